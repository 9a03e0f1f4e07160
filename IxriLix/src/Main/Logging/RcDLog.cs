/*
 * Holds one logger for the whole process. It starts as a DummyLogger, and SetLogger replaces it. A
 * null argument leaves the current logger in place.
 */
using ZenteVel.Logging;
using System;

namespace IxriLix.Main.Logging
{
    public class RcDLog
    {
        private const String LOG_PATH = "Logs";
        private static ILog _Logger = new DummyLogger();

        public static ILog Logger { get { return _Logger; } }

        public static void SetLogger(ILog Logger)
        {
            if (Logger != null)
            {
                _Logger = Logger;
            }
        }
    }
}
