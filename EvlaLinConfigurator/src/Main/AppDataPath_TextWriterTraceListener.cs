/*
 * Writes trace output to a file whose full path is resolved through the host view of the
 * application paths, and caps the file's size. Before every Write or WriteLine it checks the file
 * on disk. Once the file has grown past the limit, it closes the file and deletes it before the
 * message is written.
 */
using System.Diagnostics;
using System.IO;
using EvlaLinConfigurator.Main.AppEntry;
using ZenteVel.FileAccess;
namespace EvlaLinConfigurator.Main
{
    public class AppDataPath_TextWriterTraceListener : TextWriterTraceListener
    {
        /// <summary>
        /// The limit is in bytes, because it is compared with FileInfo.Length. A file of 500001
        /// bytes is deleted, while one of exactly 500000 bytes is kept.
        /// </summary>
        private const int DEFAULT_MAX_FILE_SIZE = 500000;
        private FileInfo _Fi;
        
        public AppDataPath_TextWriterTraceListener(string FilePath) : base(AppPaths.GetInterface().GetFullPath(ViewType.Host, FilePath))
        {
            _Fi = new FileInfo(AppPaths.GetInterface().GetFullPath(ViewType.Host, FilePath));
        }
        
        public override void Write(string message)
        {
            CheckFileSize();
            base.Write(message);
        }

        public override void WriteLine(string message)
        {
            CheckFileSize();
            base.WriteLine(message);
        }
        
        private void CheckFileSize()
        {
            // Refresh is needed because FileInfo caches Exists and Length from its first read.
            // Without it, the size growth caused by earlier writes would never be seen.
            _Fi.Refresh();
            if ((_Fi.Exists) && (_Fi.Length > DEFAULT_MAX_FILE_SIZE))
            {
                // Flush and Close come first so that the listener releases the file before Delete
                // runs.
                this.Flush();
                this.Close();
                _Fi.Delete();
            }
        }
    }
}
