namespace ZenteVel.Logging
{
    /// <summary>
    /// The LogEvent form without an event id, logged with id 0.
    /// </summary>
    public static class LogExtensions
    {
        public static void LogEvent(this ILog Log, LogEventType Type, string Msg, params object[] args)
        {
            Log.LogEvent(Type, 0, Msg, args);
        }
    }
}
