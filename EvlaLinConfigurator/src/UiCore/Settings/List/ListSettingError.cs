using System.Collections.Generic;
using ZenteVel.Culture;

namespace EvlaLinConfigurator.UiCore.Settings.List
{
    /// <summary>
    /// The base ListSetting errors for a ListSettingError implementation.
    /// </summary>
    public class ListSettingError
    {

    }
}
