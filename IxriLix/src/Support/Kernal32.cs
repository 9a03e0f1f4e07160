using System;

namespace IxriLix.Support
{
    /// <summary>
    /// The kernel32.dll calls used to open a device path and move reports through the handle. Their
    /// constants stand here in both builds; the calls are in Kernal32.Native.cs, or in the
    /// device-stack stand-in.
    /// </summary>
    public static partial class Kernal32
    {
        public const UInt32 GENERIC_READ = 0x80000000;
        public const UInt32 GENERIC_WRITE = 0x40000000;
        public const UInt32 FILE_SHARE_READ = 0x00000001;
        public const UInt32 FILE_SHARE_WRITE = 0x00000002;
        public const UInt32 OPEN_EXISTING = 3;
    }
}
