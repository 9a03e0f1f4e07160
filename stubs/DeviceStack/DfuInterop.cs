// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): the DFU driver DLL's STDFU calls, answered by the simulated controllers' DFU bootloaders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriLix.Support
{
    /// <summary>
    /// Every call returns EFirmwareUpgradeError.UpgradeErrorNoError on success; a handle whose
    /// bootloader has left the bus fails every call.
    /// </summary>
    public static partial class DfuInterop
    {
        private const uint UpgradeErrorFailed = (uint)EFirmwareUpgradeError.UpgradeErrorNoError + 1;

        private static readonly Dictionary<long, KeyValuePair<DfuBootloader, int>> _Open = new Dictionary<long, KeyValuePair<DfuBootloader, int>>();
        private static long _NextHandle = 0x0DF00000;

        public static uint STDFU_Open(string szDevicePath, out SafeDfuHandle hDevice)
        {
            lock (SimulatedDevices.Lock)
            {
                var controller = SimulatedDevices.Controllers().FirstOrDefault(c => c.DfuPresent && string.Equals(c.DfuPath, szDevicePath, StringComparison.OrdinalIgnoreCase));
                if (controller == null)
                {
                    hDevice = new SafeDfuHandle();
                    return UpgradeErrorFailed;
                }
                long handle = _NextHandle++;
                _Open[handle] = new KeyValuePair<DfuBootloader, int>(controller.Bootloader, controller.Bootloader.Generation);
                hDevice = new SafeDfuHandle(new IntPtr(handle));
                return (uint)EFirmwareUpgradeError.UpgradeErrorNoError;
            }
        }

        public static uint STDFU_Close(ref IntPtr hDevice)
        {
            lock (SimulatedDevices.Lock)
            {
                return _Open.Remove(hDevice.ToInt64()) ? (uint)EFirmwareUpgradeError.UpgradeErrorNoError : UpgradeErrorFailed;
            }
        }

        /// <summary>
        /// The bootloader has one configuration and interface; alternate setting 0 is the
        /// internal flash.
        /// </summary>
        public static uint STDFU_SelectCurrentConfiguration(ref SafeDfuHandle hDevice, uint ConfigIndex, uint InterfaceIndex, uint AlternateSetIndex)
        {
            // This stub only checks that all three indexes are 0 and sends nothing to the
            // bootloader, whereas the driver's call selects the configuration and alternate
            // setting on the device.
            return Call(hDevice, b => ConfigIndex == 0 && InterfaceIndex == 0 && AlternateSetIndex == 0);
        }

        public static uint STDFU_Dnload(ref SafeDfuHandle hDevice, byte[] pBuffer, uint nBytes, ushort nBlock)
        {
            return Call(hDevice, b => b.Dnload(pBuffer, nBytes, nBlock));
        }

        public static uint STDFU_Upload(ref SafeDfuHandle hDevice, byte[] pBuffer, uint nBytes, ushort nBlock)
        {
            return Call(hDevice, b => b.Upload(pBuffer, nBytes, nBlock));
        }

        public static uint STDFU_GetStatus(ref SafeDfuHandle hDevice, out DFU_Status DfuStatus)
        {
            DFU_Status status = new DFU_Status { bwPollTimeout = new byte[3] };
            uint result = Call(hDevice, b => { status = b.GetStatus(); return true; });
            DfuStatus = status;
            return result;
        }

        public static uint STDFU_ClrStatus(ref SafeDfuHandle hDevice)
        {
            return Call(hDevice, b => b.ClrStatus());
        }

        private static uint Call(SafeDfuHandle Handle, Func<DfuBootloader, bool> Request)
        {
            lock (SimulatedDevices.Lock)
            {
                KeyValuePair<DfuBootloader, int> open;
                if (Handle == null || Handle.IsClosed || !_Open.TryGetValue(Handle.DangerousGetHandle().ToInt64(), out open) || open.Key.Generation != open.Value)
                {
                    return UpgradeErrorFailed;
                }
                return Request(open.Key) ? (uint)EFirmwareUpgradeError.UpgradeErrorNoError : UpgradeErrorFailed;
            }
        }
    }
}
