/*
 * Severity levels for list-setting errors, and an error interface that exposes its severity and
 * accepts a culture source.
 */
using ZenteVel.Culture;
using System.Collections.Generic;

namespace EvlaLinConfigurator.UiCore.Settings.List.Errors
{
    public enum ErrorType
    {
        Warning, Failure, Info
    }

    public interface IListSettingError
    {
        ErrorType Err { get; }
        void SetCulture(ICultureSource Culture);
    }
}
