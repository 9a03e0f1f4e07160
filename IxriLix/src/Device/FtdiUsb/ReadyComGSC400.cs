using IxriLix.Main;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Logging;
using ZalnoRix.Main;
using ZenteVel.Memory;
using ZenteVel.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace IxriLix.Device.FtdiUsb
{
    /// <summary>
    /// This class sends an command requesting the device status as well as sending recurring commands to check the com link.<br/>
    /// This class communicates to the Sch instance that the device is reconnected once a response to
    /// the firmware version request command is recieved.
    /// </summary>
    internal class ReadyComGSC400
    {
        /// <summary>
        /// Stop causes pending connect or info callbacks to return without acting.
        /// </summary>
        internal enum eStatus { Start, Stop }
        private const int CONNECT_REATTEMP_DELAY = 2000;
        /// <summary>
        /// Wait in milliseconds before the second device info request after a connection.
        /// </summary>
        private const int HID_GET_DEVICE_INFO_DELAY = 4000;

        // Driver HID.
        GSC400FtdiUsbDevice _FtdiGSC400Device;
        // Delay before trying to connect to the device.
        Delay _ConnectErrorDelay;
        eStatus _Status = eStatus.Stop;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="FtdiGSC400Device">Driver Hid Instance.</param>
        public ReadyComGSC400(GSC400FtdiUsbDevice FtdiGSC400Device)
        {
            // Driver HID.
            _FtdiGSC400Device = FtdiGSC400Device;

            // Delay before trying to connect to the device.
            _ConnectErrorDelay = new Delay(CONNECT_REATTEMP_DELAY);
        }
        /// <summary>
        /// Start/stop the driver messages to the device.
        /// </summary>
        internal void Start()
        {
            RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyComGSC400>Start. Device {0}.", _FtdiGSC400Device.DeviceId);
            _Status = eStatus.Start;
            ConnectToDevice();
            return;
        }

        internal void Stop()
        {
            RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyComGSC400>Stop. Device {0}.", _FtdiGSC400Device.DeviceId);
            _Status = eStatus.Stop;

            // If a connection error delay is active, stop it. Connection attempt is over.
            if (_ConnectErrorDelay != null)
                _ConnectErrorDelay.Cancel();

            return;
        }

        /// <summary>
        /// Attempt to open the read/write file for this device.<br/>
        /// Be aware that if the HID driver Filestream directive has caching, this first step could be successful
        /// but after communication is sent to the device and a missing device creates an error, it will only be reported
        /// upon the second try to reconnect, unless this is called again.
        /// </summary>
        void ConnectToDevice()
        {
            if (CreateReadWriteAccessToDevice() == false)
            {
                // CreateReadWriteAccessToDevice returns false on success, so this branch is the
                // connected case.
                RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyCom>ConnectToDevice. Connected to device {0}.", _FtdiGSC400Device.DeviceId);

                // Send a message to the device requesting device info to start the comms.
                GetDeviceInfoFromDevice();

                // Allow the Sch to access the communications link.
                _FtdiGSC400Device.Sch.DeviceAvailable();
                return;
            }

            // Unable to connect to the device; attempt it after a delay.
            RcDLog.Logger.LogEvent(LogEventType.Error, 0, "ReadyComGSC400>ConnectToDevice. Connection error to device {0}. Attempting latter.", _FtdiGSC400Device.DeviceId);
            // Retries every CONNECT_REATTEMP_DELAY ms with no attempt limit until Stop is called.
            _ConnectErrorDelay.Start().ContinueWith((Task<bool> prevTask) => { ConnectToDeviceCallback(); });
            return;
        }

        /// <summary>
        /// Callback for the error delay where the driver attempts to connect to the device.
        /// </summary>
        void ConnectToDeviceCallback()
        {
            // Check for stop status.
            if (_Status == eStatus.Stop)
                return;

            RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyComGSC400>ConnectToDriverCallback. Attempting connection for device {0}.", _FtdiGSC400Device.DeviceId);
            ConnectToDevice();
            return;
        }

        /// <summary>
        /// Create the driver to device access.
        /// </summary>
        /// <returns></returns>
        bool CreateReadWriteAccessToDevice()
        {
            bool Results = false;

            // Reloads the FTDI details into DeviceInfo before each attempt, because Buffer.Init is
            // given DeviceSpecificInfo from there.
            FtdiD2xxQuery.Info(_FtdiGSC400Device.DeviceInfo);

            // A true result from Buffer.Init is treated as failure: the state is set to
            // FileOpenFail and true is returned to the caller.
            if ((Results = _FtdiGSC400Device.Buffer.Init(_FtdiGSC400Device.DeviceInfo.DeviceSpecificInfo)) == true)
            {
                RcDLog.Logger.LogEvent(LogEventType.Fatal, 0, "ReadyComGSC400>CreateReadWriteAccessToDevice. Error during creating buffer for Device {0}", _FtdiGSC400Device.DeviceId);
                _FtdiGSC400Device.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.FileOpenFail;
                Results = true;
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyCom>CreateReadWriteAccessToDevice. Successfully created buffer for Device {0}", _FtdiGSC400Device.DeviceId);
                _FtdiGSC400Device.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Detected;
            }

            return Results;
        }

        /// <summary>
        /// Request back device info from the device.
        /// </summary>
        void GetDeviceInfoFromDevice()
        {
            // Request the device status and capabilities.
            GetGSC400DeviceInfo();

            // Start a delay before grabbing the firmware version via the driver interface.
            var Dly = Delay.Start(HID_GET_DEVICE_INFO_DELAY);
            // TaskScheduler.Default runs the continuation on the thread pool rather than on the
            // caller's synchronisation context.
            Dly.ContinueWith((Task<bool> prevTask) => { GetFtdiInfoCallback(); }, TaskScheduler.Default);
            return;
        }

        /// <summary>
        /// Callback where the driver asks for the device status of the device to check for the firmware version.
        /// </summary>
        void GetFtdiInfoCallback()
        {
            // Check for stop status.
            if (_Status == eStatus.Stop)
            {
                RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyComGSC400>GetHidInfoCallback. Cancel as Device {0} is stopped.", _FtdiGSC400Device.DeviceId);
                return;
            }

            RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyComGSC400>GetHidInfoCallback started for Device {0}",_FtdiGSC400Device.DeviceId);

            // Create a data request for device firmware version.
            GetGSC400DeviceInfo();
            return;
        }

        /// <summary>
        /// Send a message requesting device status.
        /// </summary>
        void GetGSC400DeviceInfo()
        {
            RcDLog.Logger.LogEvent(LogEventType.Function, 0, "ReadyCom>GetHid_EvlaLinDeviceInfo started for Device {0}", _FtdiGSC400Device.DeviceId);
            // Create a data request for device info.
            DataRequest Dr = new DataRequest();
            // Driver priority sends the reply to DriverMessageRecieved rather than to the host.
            Dr.Type = RequestTypeEnum.ReadMem;
            Dr.Priority = PriorityEnum.Driver;
            Dr.Device = _FtdiGSC400Device.DeviceId;
            Mem Mem = new Mem();
            // Reads 0x11 (17) bytes from address 0, which cover the hardware, firmware and serial
            // fields used by GSC400FtdiDriverMessage.
            DataSegment DSeg = new DataSegment(0, 0x11, null);
            Mem.Add(DSeg);
            // Reads one byte at 0x3FE0, which becomes Data[1] and is read as the firmware
            // revision.
            DSeg = new DataSegment(0x3FE0, 1, null);
            Mem.Add(DSeg);
            Dr.Data = Mem;
            // Send the message.
            _FtdiGSC400Device.SendMsg(Dr, CancellationToken.None);
            return;
        }
    }
}
