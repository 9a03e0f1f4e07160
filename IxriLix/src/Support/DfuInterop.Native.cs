/*
 * Declares the P/Invoke entry points into the DFU driver DLL. Open yields the SafeDfuHandle that
 * the other calls take by ref. The descriptor calls report the transfer size and the alternate
 * settings, and Dnload, Upload and GetStatus then move blocks and poll the device state.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace IxriLix.Support
{
    /// <summary>
    /// The DFU driver DLL calls themselves (left out of the build that compiles the stand-in).
    /// </summary>
    public static partial class DfuInterop
    {
        /// <summary>
        /// One library name is shared by every DllImport below, so all calls bind to the same DLL.
        /// </summary>
        private const string DfuDll = "STDFU.dll";

        /// <summary>
        /// CharSet.Ansi marshals the device path as a narrow string, and the opened handle comes
        /// back through the out parameter.
        /// </summary>
        [DllImport(DfuDll, EntryPoint = "STDFU_Open", CharSet = CharSet.Ansi)]
        public static extern uint STDFU_Open(string szDevicePath, out SafeDfuHandle hDevice);

        [DllImport(DfuDll, EntryPoint = "STDFU_Close")]
        public static extern uint STDFU_Close(ref IntPtr hDevice);

        [DllImport(DfuDll, EntryPoint = "STDFU_SelectCurrentConfiguration")]
        public static extern uint STDFU_SelectCurrentConfiguration(ref SafeDfuHandle hDevice, uint ConfigIndex, uint InterfaceIndex, uint AlternateSetIndex);

        /// <summary>
        /// Block 0 carries a command (0x21 set address pointer, 0x41 erase); block n from 2 on
        /// is written at the address pointer + (n - 2) * the transfer size.
        /// </summary>
        [DllImport(DfuDll, EntryPoint = "STDFU_Dnload")]
        public static extern uint STDFU_Dnload(ref SafeDfuHandle hDevice, byte[] pBuffer, uint nBytes, ushort nBlock);

        [DllImport(DfuDll, EntryPoint = "STDFU_Upload")]
        public static extern uint STDFU_Upload(ref SafeDfuHandle hDevice, byte[] pBuffer, uint nBytes, ushort nBlock);

        /// <summary>
        /// Fills DFU_Status from the 6-byte reply, and its bState holds an EDfuStatus value. The
        /// export name differs in case from the C# name, so renaming the method leaves the binding
        /// unchanged.
        /// </summary>
        [DllImport(DfuDll, EntryPoint = "STDFU_Getstatus")]
        public static extern uint STDFU_GetStatus(ref SafeDfuHandle hDevice, out DFU_Status DfuStatus);

        [DllImport(DfuDll, EntryPoint = "STDFU_Clrstatus")]
        public static extern uint STDFU_ClrStatus(ref SafeDfuHandle hDevice);

        /// <summary>
        /// Returns the DFU interface number and the count of alternate settings through the ref
        /// arguments, together with the functional descriptor.
        /// </summary>
        [DllImport(DfuDll, EntryPoint = "STDFU_GetDFUDescriptor")]
        public static extern uint STDFU_GetDFUDescriptor(ref SafeDfuHandle hDevice, ref uint DFUInterfaceNum, ref uint NBOfAlternates, ref DFU_FUNCTIONAL_DESCRIPTOR pDesc);

        /// <summary>
        /// nDescSize gives the size of the struct passed in, which is 9 bytes under Pack = 1.
        /// </summary>
        [DllImport(DfuDll, EntryPoint = "STDFU_GetInterfaceDescriptor")]
        public static extern uint STDFU_GetInterfaceDescriptor(ref SafeDfuHandle hDevice, uint nConfigIdx, uint nInterfaceIdx, uint nAltSetIdx, ref USB_INTERFACE_DESCRIPTOR pDesc, uint nDescSize);

        /// <summary>
        /// Fills szString, marshalled as ANSI, with the string at nIndex, such as an interface
        /// descriptor's iInterface.
        /// </summary>
        [DllImport(DfuDll, EntryPoint = "STDFU_GetStringDescriptor", CharSet = CharSet.Ansi)]
        public static extern uint STDFU_GetStringDescriptor(ref SafeDfuHandle hDevice, uint nIndex, StringBuilder szString, uint nStringLength);
    }
}
