using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// Handle of a device opened with DfuInterop.STDFU_Open; releasing it closes the device.
    /// </summary>
    public sealed partial class SafeDfuHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeDfuHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return DfuInterop.STDFU_Close(ref handle) == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError;
        }
    }
}
