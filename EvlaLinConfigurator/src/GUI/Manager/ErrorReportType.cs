namespace EvlaLinConfigurator.GUI.Manager
{
    /// <summary>
    /// This enum is used to inform any clients that wish to know what type of error has
    /// been reported.
    /// </summary>
    public enum ErrorReportType
    {
        /// <summary>
        /// This error type is created when an unhandled application exception occurs.
        /// </summary>
        Crash,

        /// <summary>
        /// This error type is created when the applicaiton is hung, or has stopped
        /// responding.
        /// </summary>
        Hang,

        /// <summary>
        /// This error type is created when the user wishes to send general feedback or
        /// has some other, non-crash-related issue they would like to relay to the
        /// development team.
        /// </summary>
        Support
    }
}
