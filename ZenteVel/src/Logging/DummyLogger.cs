using System;

namespace ZenteVel.Logging
{
    /// <summary>
    /// Dummy logger that does nothing.  use this if no log is required.
    /// </summary>
    public class DummyLogger : ILog
    {
        /// <inheritdoc cref="ILog.LogEvent(ZenteVel.Logging.LogEventType,int,string)"/>
        public void LogEvent(LogEventType Type, int Id, string Msg)
        {
        }

        /// <inheritdoc cref="ILog.LogEvent(ZenteVel.Logging.LogEventType,int,string,params object[])"/>
        public void LogEvent(LogEventType Type, int Id, string Msg, params object[] args)
        {
        }
    }
}
