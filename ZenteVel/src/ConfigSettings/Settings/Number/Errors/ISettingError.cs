/*
 * Exposes which SettingErrorType an error object carries.
 */
namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public interface ISettingError
    {
        SettingErrorType Error { get; }
    }
}
