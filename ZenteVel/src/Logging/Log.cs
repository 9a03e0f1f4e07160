using System;
using static ZenteVel.FileAccess.FileSystemAccess;

namespace ZenteVel.Logging
{
    public static class Log
    {
        private const string LOG_PATH = "Logs";

        /// <summary>
        /// Starts as a DummyLogger, so Logger is never null and callers need no check.
        /// </summary>
        private static ILog _Logger = new DummyLogger();

        /// <summary>
        /// Returns the full path to the logs folder
        /// </summary>
        public static string LogsFolder
        {
            get
            {
                // The Logs folder under the AppData view.
                return FileAccessor.GetFullPath(FileAccess.ViewType.AppData, LOG_PATH);
            }
        }

        /// <summary>
        /// Returns the current logger being used by the library.
        /// </summary>
        public static ILog Logger
        {
            get
            {
                return _Logger;
            }
        }

        /// <summary>
        /// Set the logger used by the library.
        /// </summary>
        /// <param name="Logger">Object to set as the logger.</param>
        public static void SetLogger(ILog Logger)
        {
            // A null argument is ignored and the current logger is kept.
            if (Logger != null)
            {
                _Logger = Logger;
            }
        }
    }
}
