using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// The hid.dll calls themselves (left out of the build that compiles the stand-in).
    /// </summary>
    public static partial class Hid
    {
        [DllImport("hid.dll", SetLastError = true)]
        public static extern void HidD_GetHidGuid(ref Guid HidGuid);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes);

        /// <summary>
        /// The string calls fill Buffer with a zero-terminated UTF-16 string of at most
        /// BufferLength bytes.
        /// </summary>
        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_GetManufacturerString(SafeFileHandle HidDeviceObject, byte[] Buffer, Int32 BufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_GetProductString(SafeFileHandle HidDeviceObject, byte[] Buffer, Int32 BufferLength);

        [DllImport("hid.dll", SetLastError = true)]
        public static extern bool HidD_GetSerialNumberString(SafeFileHandle HidDeviceObject, byte[] Buffer, Int32 BufferLength);
    }
}
