using System;
using System.Runtime.InteropServices;

namespace IxriLix.Support
{
    /// <summary>
    /// The hid.dll calls used to find the HID interface class and to read a HID device's
    /// attributes and strings through a handle opened on its path. The attributes struct stands
    /// here in both builds; the calls are in Hid.Native.cs, or in the device-stack stand-in.
    /// </summary>
    public static partial class Hid
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct HIDD_ATTRIBUTES
        {
            public UInt32 Size;
            public UInt16 VendorID;
            public UInt16 ProductID;
            public UInt16 VersionNumber;
        }
    }
}
