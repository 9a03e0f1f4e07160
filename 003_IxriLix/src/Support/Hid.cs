using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// The hid.dll calls used to find the HID interface class and to read a HID device's
    /// attributes and strings through a handle opened on its path.
    /// </summary>
    public static class Hid
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct HIDD_ATTRIBUTES
        {
            public UInt32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }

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
