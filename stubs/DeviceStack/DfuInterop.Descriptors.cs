// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): the DFU driver DLL's descriptor calls, describing the simulated controllers' DfuSe bootloaders.
using System.Linq;
using System.Text;

namespace IxriLix.Support
{
    /// <summary>
    /// The bootloader has one DFU interface (number 0) with one alternate setting, the internal
    /// flash, whose string (index 4) is its DfuSe memory map built from the bootloader's sectors.
    /// </summary>
    public static partial class DfuInterop
    {
        private const ushort TRANSFER_SIZE = 2048;
        private const ushort DFUSE_VERSION = 0x011A;
        private const uint FLASH_STRING_INDEX = 4;

        public static uint STDFU_GetDFUDescriptor(ref SafeDfuHandle hDevice, ref uint DFUInterfaceNum, ref uint NBOfAlternates, ref DFU_FUNCTIONAL_DESCRIPTOR pDesc)
        {
            var desc = new DFU_FUNCTIONAL_DESCRIPTOR { bLength = 9, bDescriptorType = 0x21, bmAttributes = 0x0B, wDetachTimeOut = 255, wTransferSize = TRANSFER_SIZE, bcdDFUVersion = DFUSE_VERSION };
            uint result = Call(hDevice, b => true);
            if (result == (uint)EFirmwareUpgradeError.UpgradeErrorNoError)
            {
                DFUInterfaceNum = 0;
                NBOfAlternates = 1;
                pDesc = desc;
            }
            return result;
        }

        public static uint STDFU_GetInterfaceDescriptor(ref SafeDfuHandle hDevice, uint nConfigIdx, uint nInterfaceIdx, uint nAltSetIdx, ref USB_INTERFACE_DESCRIPTOR pDesc, uint nDescSize)
        {
            var desc = new USB_INTERFACE_DESCRIPTOR { bLength = 9, bDescriptorType = 4, bInterfaceClass = 0xFE, bInterfaceSubClass = 1, bInterfaceProtocol = 2, iInterface = (byte)FLASH_STRING_INDEX };
            uint result = Call(hDevice, b => nConfigIdx == 0 && nInterfaceIdx == 0 && nAltSetIdx == 0 && nDescSize >= 9);
            if (result == (uint)EFirmwareUpgradeError.UpgradeErrorNoError) pDesc = desc;
            return result;
        }

        /// <summary>
        /// The memory map groups runs of equal sectors: "@Internal Flash  /0x08000000/04*016Kg,...".
        /// </summary>
        public static uint STDFU_GetStringDescriptor(ref SafeDfuHandle hDevice, uint nIndex, StringBuilder szString, uint nStringLength)
        {
            var map = new StringBuilder("@Internal Flash  /0x").Append(SimulatedDevices.HidController.FlashStart.ToString("X8")).Append('/');
            uint[] sizes = DfuBootloader.SectorSizes;
            for (int i = 0; i < sizes.Length;)
            {
                int run = sizes.Skip(i).TakeWhile(s => s == sizes[i]).Count();
                map.Append(i == 0 ? "" : ",").Append(run.ToString("00")).Append('*').Append((sizes[i] / 1024).ToString("000")).Append("Kg");
                i += run;
            }
            uint result = Call(hDevice, b => nIndex == FLASH_STRING_INDEX && map.Length < nStringLength);
            if (result == (uint)EFirmwareUpgradeError.UpgradeErrorNoError) szString.Clear().Append(map);
            return result;
        }
    }
}
