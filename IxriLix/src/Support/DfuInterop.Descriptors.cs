using System.Runtime.InteropServices;

namespace IxriLix.Support
{
    /// <summary>
    /// The DFU driver DLL calls that describe an opened device: its DFU functional descriptor
    /// (transfer size, DFU version), its interface descriptors and their strings (a DfuSe
    /// alternate setting names its memory map in its string). The descriptors stand here in both
    /// builds; the calls are in DfuInterop.Native.cs, or in the device-stack stand-in.
    /// </summary>
    public static partial class DfuInterop
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DFU_FUNCTIONAL_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bmAttributes;
            public ushort wDetachTimeOut;
            public ushort wTransferSize;
            public ushort bcdDFUVersion;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct USB_INTERFACE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bInterfaceNumber;
            public byte bAlternateSetting;
            public byte bNumEndpoints;
            public byte bInterfaceClass;
            public byte bInterfaceSubClass;
            public byte bInterfaceProtocol;
            public byte iInterface;
        }
    }
}
