/*
 * Manages the connection to one HID device through a start/stop status flag and two delayed
 * callbacks. Start marks the device as started and attempts a connection: first the HID details
 * are read from the driver, then the buffer is opened on the device path. On success the device is
 * asked for its identity data once at once and again after a delay, and its scheduler is told the
 * device is available; on failure a retry is scheduled through a cancellable delay. Stop clears
 * the status and cancels a pending retry, and both callbacks check the status so late
 * continuations do nothing.
 */
using System;
using System.Threading;

using IxriLix.Main;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Logging;

using ZalnoRix.Main;

using ZenteVel.Logging;
using ZenteVel.Memory;

namespace IxriLix.Device
{
    /// <summary>
    /// Instances are made only through Create, and each one is bound to a single EvlaLinHidDevice
    /// for its whole life.
    /// </summary>
    internal class ReadyCom
    {
        internal enum eStatus
        {
            Start,
            Stop
        }

        /// <summary>
        /// Delay length passed to the retry Delay; the device-info delay below is used the same way
        /// with Delay.Start.
        /// </summary>
        private const int CONNECT_REATTEMP_DELAY = 2000;
        private const int HID_GET_DEVICE_INFO_DELAY = 4000;

        private EvlaLinHidDevice _rcHidDevice;
        private Delay _ConnectErrorDelay;

        /// <summary>
        /// Starts as Stop, so a callback that fires before Start or after Stop returns at once.
        /// </summary>
        private eStatus _Status = eStatus.Stop;

        internal static ReadyCom Create(EvlaLinHidDevice rcHidDevice)
        {
            return new ReadyCom(rcHidDevice);
        }

        private ReadyCom(EvlaLinHidDevice rcHidDevice)
        {
            _rcHidDevice = rcHidDevice;
            _ConnectErrorDelay = new Delay(CONNECT_REATTEMP_DELAY);
        }

        internal void Start()
        {
            RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "ReadyCom>Start. Device {0}.", _rcHidDevice.DeviceId);
            _Status = eStatus.Start;
            ConnectToDevice();
        }

        internal void Stop()
        {
            RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "ReadyCom>Stop. Device {0}.", _rcHidDevice.DeviceId);
            _Status = eStatus.Stop;

            // Cancels only a pending reconnect wait; a connection attempt that is already running
            // still completes.
            if (_ConnectErrorDelay != null) _ConnectErrorDelay.Cancel();
        }

        private void ConnectToDevice()
        {
            bool bError = false;

            // Each helper returns true on error, so a failed driver query skips the buffer step
            // and goes straight to the retry path.
            bError = HidQuery.GetHidInfoFromDriver(_rcHidDevice.DeviceInfo);

            if (!bError) bError = CreateReadWriteAccessToDevice();

            if (!bError)
            {
                RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "ReadyCom>ConnectToDevice. Connected to device {0}.", _rcHidDevice.DeviceId);
                GetDeviceInfoFromDevice();

                // The scheduler is only told the device is available once the driver query and the
                // buffer set-up have both succeeded.
                _rcHidDevice.Sch.DeviceAvailable();
            }
            else
            {
                // Each failure schedules exactly one retry, and that retry can schedule the next
                // one, so attempts keep repeating until a connection succeeds or Stop is called.
                RcDLog.Logger.LogEvent(LogEventType.WARNING, 0, "ReadyCom>ConnectToDevice. Connection error to device {0}. Attempting latter.", _rcHidDevice.DeviceId);

                // attempt to reconnect later
                _ConnectErrorDelay.Start().ContinueWith((prevTask) => ConnectToDeviceCallback());
            }
        }

        private void ConnectToDeviceCallback()
        {
            // Without this check a retry that was already queued when Stop ran would reconnect a
            // stopped device.
            if (_Status == eStatus.Stop) return;
            RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "ReadyCom>ConnectToDriverCallback. Attempting connection for device {0}.", _rcHidDevice.DeviceId);
            ConnectToDevice();
        }

        private bool CreateReadWriteAccessToDevice()
        {
            bool bError = false;

            // bError takes the value returned by Init, and true is treated as failure; DeviceState
            // records the outcome as FileOpenFail or Detected.
            if (bError = _rcHidDevice.Buffer.Init(_rcHidDevice.DeviceInfo.DevicePath))
            {
                RcDLog.Logger.LogEvent(LogEventType.ERROR, 0, "ReadyCom>CreateReadWriteAccessToDevice. Error during creating buffer for Device {0}", _rcHidDevice.DeviceId);

                _rcHidDevice.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.FileOpenFail;
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "ReadyCom>CreateReadWriteAccessToDevice. Successfully created buffer for Device {0}", _rcHidDevice.DeviceId);
                _rcHidDevice.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Detected;
            }

            return bError;
        }

        /// <summary>
        /// The second request uses the static Delay.Start, which Stop does not cancel, so
        /// GetHidInfoCallback must check the status itself.
        /// </summary>
        private void GetDeviceInfoFromDevice()
        {
            // send commands for device specific data
            GetHid_DeviceInfo();

            // attempt to get remaing info after some time has passed
            Delay.Start(HID_GET_DEVICE_INFO_DELAY).ContinueWith((prevTask) => GetHidInfoCallback());
        }

        private void GetHidInfoCallback()
        {
            if (_Status == eStatus.Stop)
            {
                RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "Scheduler>GetHidInfoCallback. Cancel as Device {0} is stopped.", _rcHidDevice.DeviceId);
                return;
            }

            RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "Scheduler>GetHidInfoCallback started for Device {0}", _rcHidDevice.DeviceId);
            GetHid_DeviceInfo();
        }

        /// <summary>
        /// Picks the identity read for the device's PID; Pid is parsed from the instance id or the
        /// device path each time it is read.
        /// </summary>
        private void GetHid_DeviceInfo()
        {
            // These product IDs use the TgPro memory layout. Every other PID uses the EvlaLin
            // read.
            if (_rcHidDevice.DeviceInfo.Pid == 1536
                || _rcHidDevice.DeviceInfo.Pid == 1537
                || _rcHidDevice.DeviceInfo.Pid == 1538
                || _rcHidDevice.DeviceInfo.Pid == 512)
            {
                GetHid_TgProDeviceInfo();
            }
            else
            {
                GetHid_EvlaLinDeviceInfo();
            }
        }

        private void GetHid_EvlaLinDeviceInfo()
        {
            RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "ReadyCom>GetHid_EvlaLinDeviceInfo started for Device {0}", _rcHidDevice.DeviceId);

            DataRequest req = new DataRequest();
            req.Type = RequestTypeEnum.ReadMem;
            req.Priority = PriorityEnum.Driver;
            req.Device = _rcHidDevice.DeviceId;

            // Reads 17 bytes starting at address 0, using the memory type and section that Mem
            // gives a single segment by default.
            DataSegment ds = new DataSegment(0L, 17, null);
            req.Data = new Mem(ds);
            _rcHidDevice.SendMsg(req, CancellationToken.None);

        }

        private void GetHid_TgProDeviceInfo()
        {
            RcDLog.Logger.LogEvent(LogEventType.DEBUG1, 0, "GetHid_TgProDeviceInfo started for Device {0}", _rcHidDevice.DeviceId);

            DataRequest req = new DataRequest();
            req.Type = RequestTypeEnum.ReadMem;
            req.Priority = PriorityEnum.Driver;
            req.Device = _rcHidDevice.DeviceId;

            // Reads 84 bytes starting at address 16 of Mem memory, section 1 (backup domain).
            DataSegment ds = new DataSegment(16L, 84, null);

            // Unlike the EvlaLin read, this builds the Mem explicitly so it can name the memory
            // type and section.
            Mem data = new Mem();
            data.Add(ds, EMemType.Mem, 1);
            req.Data = data;
            _rcHidDevice.SendMsg(req, CancellationToken.None);
        }
    }
}
