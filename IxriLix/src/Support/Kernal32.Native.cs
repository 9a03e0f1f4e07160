using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// The kernel32.dll calls themselves (left out of the build that compiles the stand-in).
    /// </summary>
    public static partial class Kernal32
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode,
            IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// On a handle opened without overlapped I/O, blocks until one whole input report has
        /// been read or the I/O is cancelled.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool ReadFile(SafeFileHandle hFile, byte[] lpBuffer, UInt32 nNumberOfBytesToRead,
            out UInt32 lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool WriteFile(SafeFileHandle hFile, byte[] lpBuffer, UInt32 nNumberOfBytesToWrite,
            out UInt32 lpNumberOfBytesWritten, IntPtr lpOverlapped);

        /// <summary>
        /// Cancels the I/O pending on hFile from any thread, so a blocked ReadFile returns false.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelIoEx(SafeFileHandle hFile, IntPtr lpOverlapped);
    }
}
