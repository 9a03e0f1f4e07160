using System;
using System.Runtime.InteropServices;

namespace IxriLix.Support
{
    /// <summary>
    /// The DFU driver DLL calls used to program a device in its DFU bootloader. Every call returns
    /// EFirmwareUpgradeError.UpgradeErrorNoError on success. The codes, states and structs stand
    /// here in both builds; the calls are in DfuInterop.Native.cs, or in the device-stack stand-in.
    /// </summary>
    public static partial class DfuInterop
    {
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
    }
}
