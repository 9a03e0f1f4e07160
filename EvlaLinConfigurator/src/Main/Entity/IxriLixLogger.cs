using ZenteVel.Logging;

namespace EvlaLinConfigurator.Main.Entity
{
    /// <summary>
    /// Hands the device library's (IxriLix) log events to the program's logger, marked as its own.
    /// </summary>
    internal class IxriLixLogger : ILog
    {
        private const string SOURCE = "IxriLix>";

        public void LogEvent(LogEventType Type, int Id, string Msg)
        {
            Log.Logger.LogEvent(Type, Id, SOURCE + Msg);
        }

        public void LogEvent(LogEventType Type, int Id, string Msg, params object[] args)
        {
            Log.Logger.LogEvent(Type, Id, SOURCE + Msg, args);
        }
    }
}
