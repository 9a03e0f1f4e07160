// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): the simulated controller's DFU bootloader (DfuSe commands over DFU 1.1 states) that the DfuInterop stand-in drives.
using System;
using System.Linq;

namespace IxriLix.Support
{
    /// <summary>
    /// The bootloader of one simulated controller. Block 0 carries a command (0x21 set address
    /// pointer, 0x41 erase the sector at an address; no data: leave DFU), block n from 2 on is
    /// data at the pointer + (n - 2) * the transfer length. A download runs at the next
    /// GETSTATUS. Flash cells are programmed only when erased (0xFF).
    /// </summary>
    internal class DfuBootloader
    {
        private const byte STATUS_OK = 0x00;
        private const byte STATUS_ERR_PROG = 0x06;
        private const byte STATUS_ERR_ADDRESS = 0x08;
        private const byte STATUS_ERR_STALLEDPKT = 0x0F;
        /// <summary>
        /// Sector sizes of the flash, from its start.
        /// </summary>
        internal static readonly uint[] SectorSizes = { 0x4000, 0x4000, 0x4000, 0x4000, 0x10000, 0x20000, 0x20000, 0x20000, 0x20000, 0x20000, 0x20000, 0x20000 };

        private readonly SimulatedDevices.HidController _Controller;
        private DfuInterop.EDfuStatus _State = DfuInterop.EDfuStatus.DfuIdleState;
        private byte _Status = STATUS_OK;
        private uint _Pointer = SimulatedDevices.HidController.FlashStart;
        private byte[] _Pending;
        private ushort _PendingBlock;
        /// <summary>
        /// Raised when the bootloader leaves the bus; handles opened before then are dead.
        /// </summary>
        internal int Generation;

        internal DfuBootloader(SimulatedDevices.HidController Controller)
        {
            _Controller = Controller;
        }

        internal void Lose()
        {
            Generation++;
            _State = DfuInterop.EDfuStatus.DfuIdleState;
            _Status = STATUS_OK;
            _Pointer = SimulatedDevices.HidController.FlashStart;
        }

        internal bool Dnload(byte[] Buffer, uint Length, ushort Block)
        {
            if ((_State != DfuInterop.EDfuStatus.DfuIdleState && _State != DfuInterop.EDfuStatus.DfuDnloadIdleState) || Block == 1 || Buffer.Length < Length)
            {
                return Stall();
            }
            _Pending = Buffer.Take((int)Length).ToArray();
            _PendingBlock = Block;
            _State = Block == 0 && Length == 0 ? DfuInterop.EDfuStatus.DfuManifestSyncState : DfuInterop.EDfuStatus.DfuDnloadSyncState;
            return true;
        }

        internal bool Upload(byte[] Buffer, uint Length, ushort Block)
        {
            if ((_State != DfuInterop.EDfuStatus.DfuIdleState && _State != DfuInterop.EDfuStatus.DfuUploadIdleState) || Block < 2 || Buffer.Length < Length)
            {
                return Stall();
            }
            long offset = _Pointer - SimulatedDevices.HidController.FlashStart + (long)(Block - 2) * Length;
            if (offset < 0 || offset + Length > _Controller.Flash.Length)
            {
                return Stall();
            }
            Array.Copy(_Controller.Flash, offset, Buffer, 0, Length);
            _State = DfuInterop.EDfuStatus.DfuUploadIdleState;
            return true;
        }

        /// <summary>
        /// GETSTATUS: runs a pending download (sync to busy), then reports download-idle; a leave
        /// request restarts the controller into its application.
        /// </summary>
        internal DfuInterop.DFU_Status GetStatus()
        {
            if (_State == DfuInterop.EDfuStatus.DfuDnloadSyncState)
            {
                _Status = Execute();
                _State = _Status == STATUS_OK ? DfuInterop.EDfuStatus.DfuDnloadBusyState : DfuInterop.EDfuStatus.DfuErrorState;
            }
            else if (_State == DfuInterop.EDfuStatus.DfuDnloadBusyState)
            {
                _State = DfuInterop.EDfuStatus.DfuDnloadIdleState;
            }
            else if (_State == DfuInterop.EDfuStatus.DfuManifestSyncState)
            {
                _State = DfuInterop.EDfuStatus.DfuManifestState;
                _Controller.Restart(false);
            }
            return new DfuInterop.DFU_Status { bStatus = _Status, bwPollTimeout = new byte[3], bState = (byte)_State };
        }

        /// <summary>
        /// CLRSTATUS is valid in dfuERROR only; elsewhere the request stalls into dfuERROR.
        /// </summary>
        internal bool ClrStatus()
        {
            if (_State != DfuInterop.EDfuStatus.DfuErrorState)
            {
                return Stall();
            }
            _State = DfuInterop.EDfuStatus.DfuIdleState;
            _Status = STATUS_OK;
            return true;
        }

        private bool Stall()
        {
            _State = DfuInterop.EDfuStatus.DfuErrorState;
            _Status = STATUS_ERR_STALLEDPKT;
            return false;
        }

        private byte Execute()
        {
            byte[] flash = _Controller.Flash;
            if (_PendingBlock >= 2)
            {
                long offset = _Pointer - SimulatedDevices.HidController.FlashStart + (long)(_PendingBlock - 2) * _Pending.Length;
                if (offset < 0 || offset + _Pending.Length > flash.Length) return STATUS_ERR_ADDRESS;
                if (Enumerable.Range((int)offset, _Pending.Length).Any(i => flash[i] != 0xFF)) return STATUS_ERR_PROG;
                Array.Copy(_Pending, 0, flash, offset, _Pending.Length);
                return STATUS_OK;
            }
            if (_Pending.Length != 5 || (_Pending[0] != 0x21 && _Pending[0] != 0x41)) return STATUS_ERR_STALLEDPKT;
            uint address = BitConverter.ToUInt32(_Pending, 1);
            if (address < SimulatedDevices.HidController.FlashStart || address - SimulatedDevices.HidController.FlashStart >= flash.Length) return STATUS_ERR_ADDRESS;
            if (_Pending[0] == 0x21)
            {
                _Pointer = address;
                return STATUS_OK;
            }
            uint start = 0;
            foreach (uint size in SectorSizes)
            {
                if (address - SimulatedDevices.HidController.FlashStart < start + size)
                {
                    for (uint i = start; i < start + size; i++) flash[i] = 0xFF;
                    break;
                }
                start += size;
            }
            return STATUS_OK;
        }
    }
}
