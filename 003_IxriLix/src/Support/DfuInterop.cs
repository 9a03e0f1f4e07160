using System;
using System.Runtime.InteropServices;

namespace IxriLix.Support
{
    /// <summary>
    /// The DFU driver DLL calls used to program a device in its DFU bootloader. Every call returns
    /// EFirmwareUpgradeError.UpgradeErrorNoError on success.
    /// </summary>
    public static partial class DfuInterop
    {
        private const string DfuDll = "STDFU.dll";

        public enum EFirmwareUpgradeError : uint
        {
            UpgradeErrorNoError = 0x12340000,
        }

        /// <summary>
        /// The bState values of a GETSTATUS reply (DFU 1.1).
        /// </summary>
        public enum EDfuStatus : byte
        {
            AppIdleState = 0,
            AppDetachState = 1,
            DfuIdleState = 2,
            DfuDnloadSyncState = 3,
            DfuDnloadBusyState = 4,
            DfuDnloadIdleState = 5,
            DfuManifestSyncState = 6,
            DfuManifestState = 7,
            DfuManifestWaitResetState = 8,
            DfuUploadIdleState = 9,
            DfuErrorState = 10,
        }

        /// <summary>
        /// The 6-byte GETSTATUS reply.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct DFU_Status
        {
            public byte bStatus;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public byte[] bwPollTimeout;
            public byte bState;
            public byte iString;
        }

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

        [DllImport(DfuDll, EntryPoint = "STDFU_Getstatus")]
        public static extern uint STDFU_GetStatus(ref SafeDfuHandle hDevice, out DFU_Status DfuStatus);

        [DllImport(DfuDll, EntryPoint = "STDFU_Clrstatus")]
        public static extern uint STDFU_ClrStatus(ref SafeDfuHandle hDevice);
    }
}
