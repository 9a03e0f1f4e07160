// Stand-in for the FTDI vendor's managed D2XX wrapper (class FTD2XX_NET.FTDI): only the members the project calls, answering for the simulated GSC400 controllers of SimulatedGsc400.
using System;

namespace FTD2XX_NET
{
    /// <summary>
    /// One D2XX device handle. Devices are the GSC400 controllers plugged into SimulatedGsc400;
    /// an instance opens one of them by serial number and moves bytes to and from its UART.
    /// </summary>
    public class FTDI
    {
        public enum FT_STATUS
        {
            FT_OK = 0,
            FT_INVALID_HANDLE = 1,
            FT_DEVICE_NOT_FOUND = 2,
            FT_DEVICE_NOT_OPENED = 3,
            FT_IO_ERROR = 4,
            FT_INVALID_PARAMETER = 6,
            FT_INVALID_BAUD_RATE = 7,
        }

        /// <summary>
        /// One entry of the device list.
        /// </summary>
        public class FT_DEVICE_INFO_NODE
        {
            public string SerialNumber;
        }

        public class FT_DATA_BITS
        {
            public const byte FT_BITS_8 = 8;
        }

        public class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0;
        }

        public class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0;
        }

        public class FT_PURGE
        {
            public const byte FT_PURGE_RX = 1;
            public const byte FT_PURGE_TX = 2;
        }

        private SimulatedGsc400.Controller _Device;

        public FT_STATUS GetNumberOfDevices(ref UInt32 devcount)
        {
            devcount = (UInt32)SimulatedGsc400.List().Length;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills the caller's array with new nodes, one per device, in plug order.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            var devices = SimulatedGsc400.List();
            if (devicelist.Length < devices.Length) return FT_STATUS.FT_INVALID_PARAMETER;
            for (int i = 0; i < devices.Length; i++)
            {
                devicelist[i] = new FT_DEVICE_INFO_NODE { SerialNumber = devices[i].SerialNumber };
            }
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// A device is opened by one handle at a time, as with the real driver.
        /// </summary>
        public FT_STATUS OpenBySerialNumber(string serialnumber)
        {
            if (_Device != null) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            var device = SimulatedGsc400.Find(serialnumber);
            if (device == null) return FT_STATUS.FT_DEVICE_NOT_FOUND;
            if (!device.Open()) return FT_STATUS.FT_DEVICE_NOT_OPENED;
            _Device = device;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            if (_Device == null) return FT_STATUS.FT_INVALID_HANDLE;
            _Device.Close();
            _Device = null;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS SetBaudRate(UInt32 BaudRate)
        {
            if (BaudRate < 300 || BaudRate > 3000000) return FT_STATUS.FT_INVALID_BAUD_RATE;
            return Use(d => d.BaudRate = BaudRate);
        }

        public FT_STATUS SetDataCharacteristics(byte DataBits, byte StopBits, byte Parity)
        {
            return Use(d => d.Framing = DataBits | StopBits << 8 | Parity << 16);
        }

        /// <summary>
        /// A read timeout of 0 makes Read wait until all requested bytes have come.
        /// </summary>
        public FT_STATUS SetTimeouts(UInt32 ReadTimeout, UInt32 WriteTimeout)
        {
            return Use(d => d.ReadTimeout = ReadTimeout);
        }

        public FT_STATUS Purge(UInt32 purgemask)
        {
            return Use(d => { if ((purgemask & FT_PURGE.FT_PURGE_RX) != 0) d.PurgeRx(); });
        }

        public FT_STATUS GetRxBytesAvailable(ref UInt32 RxQueue)
        {
            UInt32 count = 0;
            var status = Use(d => count = (UInt32)d.RxCount);
            RxQueue = count;
            return status;
        }

        public FT_STATUS Read(byte[] dataBuffer, UInt32 numBytesToRead, ref UInt32 numBytesRead)
        {
            if (_Device == null) return FT_STATUS.FT_INVALID_HANDLE;
            if (dataBuffer.Length < numBytesToRead) return FT_STATUS.FT_INVALID_PARAMETER;
            int read;
            bool ok = _Device.Read(dataBuffer, (int)numBytesToRead, out read);
            numBytesRead = (UInt32)read;
            return ok ? FT_STATUS.FT_OK : FT_STATUS.FT_IO_ERROR;
        }

        public FT_STATUS Write(byte[] dataBuffer, Int32 numBytesToWrite, ref UInt32 numBytesWritten)
        {
            numBytesWritten = 0;
            if (dataBuffer.Length < numBytesToWrite) return FT_STATUS.FT_INVALID_PARAMETER;
            var status = Use(d => d.Write(dataBuffer, numBytesToWrite));
            if (status == FT_STATUS.FT_OK) numBytesWritten = (UInt32)numBytesToWrite;
            return status;
        }

        /// <summary>
        /// Runs Action on the open device; a device unplugged since it was opened answers with an
        /// I/O error.
        /// </summary>
        private FT_STATUS Use(Action<SimulatedGsc400.Controller> Action)
        {
            var device = _Device;
            if (device == null) return FT_STATUS.FT_INVALID_HANDLE;
            if (!device.Present) return FT_STATUS.FT_IO_ERROR;
            Action(device);
            return FT_STATUS.FT_OK;
        }
    }
}
