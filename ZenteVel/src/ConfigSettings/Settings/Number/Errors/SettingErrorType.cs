/*
 * Five setting error kinds; Unknown is zero, so an unassigned value reads as Unknown.
 */
namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public enum SettingErrorType
    {
        Unknown,
        Info,
        Warning,
        Error,
        CopyError
    }
}
