using ZenteVel.Tasks;

namespace EvlaLinConfigurator
{
    /// <summary>
    /// Task error codes of the program's own tasks, the same numbers as ZenteVel's TaskError.
    /// </summary>
    public enum Errors
    {
        CancelledByUser = TaskError.USER_CANCELED,
        ConfigurationObtainError = TaskError.CONFIGUIHOST_HOSTNULL,
        Exception = TaskError.CONFIGUIHOST_GENERROR,
    }

    /// <summary>
    /// Permission codes toggled on a settings host; code 0 is the advanced (OEM) mode.
    /// </summary>
    public enum PermissionCodes
    {
        AdvancedMode = 0,
    }
}
