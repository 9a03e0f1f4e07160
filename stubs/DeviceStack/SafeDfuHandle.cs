// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): the handle of a simulated DFU bootloader opened with DfuInterop.STDFU_Open.
using System;
using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// Handle of a device opened with DfuInterop.STDFU_Open; releasing it closes the device.
    /// </summary>
    public sealed class SafeDfuHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeDfuHandle() : base(true)
        {
        }

        internal SafeDfuHandle(IntPtr Handle) : base(true)
        {
            SetHandle(Handle);
        }

        protected override bool ReleaseHandle()
        {
            return DfuInterop.STDFU_Close(ref handle) == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError;
        }
    }
}
