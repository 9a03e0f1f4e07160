using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using ZenteVel.Logging;

namespace EvlaLinConfigurator.Library
{
    /// <summary>
    /// The program's logger: one line per event on Trace, which App.config routes into the log
    /// file of the logs folder (AppDataPath_TextWriterTraceListener).
    /// </summary>
    public class Logger : ILog
    {
        public void LogEvent(LogEventType Type, int Id, string Msg)
        {
            Trace.WriteLine(string.Format(
                CultureInfo.InvariantCulture,
                "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2} ({3}): {4}",
                DateTime.Now,
                Thread.CurrentThread.ManagedThreadId,
                Type,
                Id,
                Msg));
        }

        public void LogEvent(LogEventType Type, int Id, string Msg, params object[] args)
        {
            string Text;
            try
            {
                Text = (args == null || args.Length == 0) ? Msg : string.Format(CultureInfo.InvariantCulture, Msg, args);
            }
            catch (FormatException)
            {
                // A message that does not fit its arguments is still logged, with them appended.
                Text = Msg + " | " + string.Join(" | ", args);
            }

            LogEvent(Type, Id, Text);
        }
    }
}
