namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Event ids passed to ILog.LogEvent.
    /// </summary>
    public static class LogEvents
    {
        /// <summary>
        /// A general message of the program, the id that every other log call passes.
        /// </summary>
        public const int ApplicationMessage = 0;
    }
}
