using System.Runtime.InteropServices;
using System.Text;

namespace IxriLix.Support
{
    /// <summary>
    /// The DFU driver DLL calls that describe an opened device: its DFU functional descriptor
    /// (transfer size, DFU version), its interface descriptors and their strings (a DfuSe
    /// alternate setting names its memory map in its string).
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

        [DllImport(DfuDll, EntryPoint = "STDFU_GetDFUDescriptor")]
        public static extern uint STDFU_GetDFUDescriptor(ref SafeDfuHandle hDevice, ref uint DFUInterfaceNum, ref uint NBOfAlternates, ref DFU_FUNCTIONAL_DESCRIPTOR pDesc);

        [DllImport(DfuDll, EntryPoint = "STDFU_GetInterfaceDescriptor")]
        public static extern uint STDFU_GetInterfaceDescriptor(ref SafeDfuHandle hDevice, uint nConfigIdx, uint nInterfaceIdx, uint nAltSetIdx, ref USB_INTERFACE_DESCRIPTOR pDesc, uint nDescSize);

        [DllImport(DfuDll, EntryPoint = "STDFU_GetStringDescriptor", CharSet = CharSet.Ansi)]
        public static extern uint STDFU_GetStringDescriptor(ref SafeDfuHandle hDevice, uint nIndex, StringBuilder szString, uint nStringLength);
    }
}
