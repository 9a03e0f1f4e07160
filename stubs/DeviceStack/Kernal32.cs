// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): the kernel32.dll device I/O calls, answered by the simulated EvlaLin HID controllers.
using System;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// Opens a controller's HID path and moves reports through the handle: 64-byte input reports
    /// (report id 0, then 63 bytes) and 32-byte output reports (report id 0, then 31 bytes).
    /// </summary>
    public static partial class Kernal32
    {
        private const int INPUT_REPORT_LENGTH = 64;
        private const int OUTPUT_REPORT_LENGTH = 32;

        /// <summary>
        /// Gives an invalid handle when no controller in its application has this path.
        /// </summary>
        public static SafeFileHandle CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode,
            IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile)
        {
            return SimulatedDevices.Open(lpFileName, dwDesiredAccess);
        }

        /// <summary>
        /// Blocks until an input report comes; false when the I/O is cancelled, the handle closed
        /// or the device gone.
        /// </summary>
        public static bool ReadFile(SafeFileHandle hFile, byte[] lpBuffer, UInt32 nNumberOfBytesToRead,
            out UInt32 lpNumberOfBytesRead, IntPtr lpOverlapped)
        {
            lpNumberOfBytesRead = 0;
            var session = SimulatedDevices.Find(hFile);
            if (session == null || !session.Read || nNumberOfBytesToRead < INPUT_REPORT_LENGTH || lpBuffer.Length < INPUT_REPORT_LENGTH) return false;
            lock (SimulatedDevices.Lock)
            {
                session.Reading = true;
                try
                {
                    while (session.Reports.Count == 0)
                    {
                        if (session.Cancelled || session.Lost || hFile.IsClosed) return false;
                        // Closing the handle wakes nobody, so the wait looks again now and then.
                        Monitor.Wait(SimulatedDevices.Lock, 50);
                    }
                    Array.Copy(session.Reports.Dequeue(), lpBuffer, INPUT_REPORT_LENGTH);
                    lpNumberOfBytesRead = INPUT_REPORT_LENGTH;
                    return true;
                }
                finally
                {
                    session.Reading = false;
                    session.Cancelled = false;
                }
            }
        }

        /// <summary>
        /// Hands one output report to the controller, which answers it a little later.
        /// </summary>
        public static bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, UInt32 nNumberOfBytesToWrite,
            out UInt32 lpNumberOfBytesWritten, IntPtr lpOverlapped)
        {
            lpNumberOfBytesWritten = 0;
            var session = SimulatedDevices.Find(hFile);
            if (session == null || !session.Write || nNumberOfBytesToWrite != OUTPUT_REPORT_LENGTH || lpBuffer.Length < OUTPUT_REPORT_LENGTH) return false;
            session.Controller.Receive(lpBuffer);
            lpNumberOfBytesWritten = OUTPUT_REPORT_LENGTH;
            return true;
        }

        /// <summary>
        /// Cancels a ReadFile pending on hFile; false when none is.
        /// </summary>
        public static bool CancelIoEx(SafeFileHandle hFile, IntPtr lpOverlapped)
        {
            var session = SimulatedDevices.Find(hFile);
            if (session == null) return false;
            lock (SimulatedDevices.Lock)
            {
                if (!session.Reading) return false;
                session.Cancelled = true;
                Monitor.PulseAll(SimulatedDevices.Lock);
                return true;
            }
        }
    }
}
