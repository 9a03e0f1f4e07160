using System.IO;
using ZenteVel.DFU;
using ZenteVel.Logging;

namespace EvlaLinConfigurator.Library
{
    /// <summary>
    /// Firmware (.dfu) helpers shared by the package editor, the firmware menu and the DFU tasks.
    /// </summary>
    public static partial class DfuUtil
    {
        /// <summary>
        /// Reads the file into memory and parses it; null when the file cannot be read or is not
        /// a valid DFU file. The caller disposes the returned file.
        /// </summary>
        public static DfuFile OpenDfu(string Path)
        {
            MemoryStream Stream = new MemoryStream();
            try
            {
                using (FileStream File = System.IO.File.OpenRead(Path))
                {
                    File.CopyTo(Stream);
                }
            }
            catch (IOException Ex)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "DfuUtil>OpenDfu: Cannot read {0}: {1}", Path, Ex.Message);
                Stream.Dispose();
                return null;
            }
            DfuFile Dfu = new DfuFile(Stream);
            Dfu.Init();
            if (!Dfu.IsDfuFileValid())
            {
                Dfu.Dispose();
                return null;
            }
            return Dfu;
        }
    }
}
