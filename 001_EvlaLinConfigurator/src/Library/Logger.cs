using System;
using System.Diagnostics;
using System.Globalization;
using ZenteVel.Logging;

namespace EvlaLinConfigurator.Library
{
    /// <summary>
    /// The program's logger (installed by Startup with Log.SetLogger): each event becomes one line
    /// with time, type and id on the trace listeners that app.config names.
    /// </summary>
    public class Logger : ILog
    {
        private readonly object _Lock = new object();

        public void LogEvent(LogEventType Type, int Id, string Msg)
        {
            lock (_Lock)
            {
                Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}] {3}", DateTime.Now, Type, Id, Msg));
                Trace.Flush();
            }
        }

        /// <summary>
        /// Msg is a composite format filled with the arguments.
        /// </summary>
        public void LogEvent(LogEventType Type, int Id, string Msg, params object[] args)
        {
            LogEvent(Type, Id, ((args == null) || (args.Length == 0)) ? Msg : string.Format(CultureInfo.InvariantCulture, Msg, args));
        }
    }
}
