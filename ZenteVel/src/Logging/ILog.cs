/*
 * Declares logging an event by type, id and message, with or without extra arguments.
 */
using System;

namespace ZenteVel.Logging
{
    public interface ILog
    {
        void LogEvent(LogEventType Type, int Id, string Msg);

        void LogEvent(LogEventType Type, int Id, string Msg, params object[] args);
    }
}
