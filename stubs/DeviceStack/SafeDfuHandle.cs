// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): how the simulated DFU driver makes the handle of a bootloader opened with DfuInterop.STDFU_Open.
using System;

namespace IxriLix.Support
{
    public sealed partial class SafeDfuHandle
    {
        internal SafeDfuHandle(IntPtr Handle) : base(true)
        {
            SetHandle(Handle);
        }
    }
}
