using System.IO;
using ZenteVel.DFU;

namespace EvlaLinConfigurator.Library
{
    /// <summary>
    /// Helpers for DFU firmware files and the controllers in DFU (program) mode (DfuUtil.Device.cs).
    /// </summary>
    public static partial class DfuUtil
    {
        /// <summary>
        /// Reads and checks a DFU file; null when it is missing, unreadable or not a valid DFU file.
        /// The caller disposes the result.
        /// </summary>
        public static DfuFile OpenDfu(string Path)
        {
            if (!File.Exists(Path))
            {
                return null;
            }
            DfuFile Dfu = new DfuFile(new MemoryStream(File.ReadAllBytes(Path)));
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
