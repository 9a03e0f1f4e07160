/*
 * Drives one HID device. SendMsg wraps each request in a Tracker and queues it on a Scheduler,
 * which talks to the device through an EvlaLinHidCom protocol over a filtered view of an
 * EvlaLinHidBuffer. A second filtered view of the same buffer feeds a DataMonProtocol, whose
 * results are read back through the IDataMonSource members. Scheduler replies arrive in
 * MessageRecieved: Priority1 replies fill in firmware, hardware and serial data on _Info here, and
 * all other replies go to the factory through IDeviceHasUpdate. USB add and remove and buffer send
 * errors move _Info.DeviceState and start or stop the ReadyCom link, with each change reported as
 * a device update event.
 */
using IxriLix.Buffers;
using IxriLix.Device_Factory;
using IxriLix.Main;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Logging;
using IxriLix.Main.Sch;
using IxriLix.Protocols;
using IxriLix.Support;
using ZalnoRix.Buffers;
using ZenteVel;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.DataMon;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Versioning;
using System;
using System.Collections.Generic;
using System.Threading;

namespace IxriLix.Device
{
    public class EvlaLinHidDevice : UsbDevice, IDataMonSource
    {
        Scheduler _Sch;
        EvlaLinHidBuffer _Buffer = new EvlaLinHidBuffer();
        readonly ReadyCom _ComLink;
        readonly DataMonProtocol _dataProtocol;
        readonly DataMonSource _dataMonSrc;
        readonly IDeviceHasUpdate _IHaveUpdate;
        /// <summary>
        /// The retry counts are static, so a change made through the properties below applies to
        /// every device instance.
        /// </summary>
        private static byte _RwAttemps = 3;
        private static byte _VerReadAttemps = 3;
        private static byte _VerAttemps = 3;

        public EvlaLinHidDevice(sDeviceInfo DeviceInfo, IDeviceHasUpdate FactoryUpdateMeans)
        {
            _Info = DeviceInfo;
            _IHaveUpdate = FactoryUpdateMeans;
            // The scheduler is keyed by the device ID and calls back into MessageRecieved and
            // Sch_ProgressUpdate.
            _Sch = Scheduler.Create(_Info.DeviceId, MessageRecieved, Sch_ProgressUpdate);
            _Buffer = new EvlaLinHidBuffer();
            _Buffer.SendError += DriverCommLost;
            // The filter splits the buffer's traffic. GetPrimary with 0x05 and the first byte list
            // gives the stream used by the scheduler's protocol, and GetSecondary with 0x05 and
            // the second list gives the stream used by DataMonProtocol.
            BufferFilter filter = new BufferFilter(_Buffer);
            EvlaLinHidCom protocol = new EvlaLinHidCom();
            protocol.Init(filter.GetPrimary(0x05,
                new List<byte>
                {
               0xA0, 0xA3, 0xA1, 0xA4, 0xA2, 0xA5,
               0xE1,
                }));
            _Sch.Init(protocol);
            IDataMonViewFactory vFactory;
            // The product ID chooses the view factory for the data monitor; any ID not listed
            // falls back to the Tg factory.
            if (_Info.Pid == 0x600 || _Info.Pid == 0x601 ||
                _Info.Pid == 0x602)
            {
                vFactory = new ProDataMonCultureFactory();
            }
            else if (_Info.Pid == 0x7350 || _Info.Pid == 0x7410)
            {
                vFactory = new TeDataMonCultureFactory();
            }
            else
            {
                vFactory = new TgDataMonCultureFactory();
            }
            _dataMonSrc = new DataMonSource(60, vFactory);
            _dataProtocol = new DataMonProtocol(filter.GetSecondary(0x05, new List<byte> { 0xC0, 0xC1, 0xC3 }), _dataMonSrc);
            // The link is only created here; UsbAdded, UsbAddedExisted and SendErrorCallback start
            // it.
            _ComLink = ReadyCom.Create(this);
        }

        internal Scheduler Sch { get => _Sch; set => _Sch = value; }
        internal IBuffer Buffer { get { return _Buffer; } }

        public static byte RwAttemps { get => _RwAttemps; set => _RwAttemps = value; }
        public static byte VerReadAttemps { get => _VerReadAttemps; set => _VerReadAttemps = value; }
        public static byte VerAttemps { get => _VerAttemps; set => _VerAttemps = value; }


        /// <summary>
        /// Stops the link, then the scheduler, then the buffer, and nulls the scheduler and buffer
        /// fields. No other member that uses them may be called afterwards, because SendMsg, Reset
        /// and the error handlers dereference these fields.
        /// </summary>
        public override void Terminate()
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinHidDevice>Terminate: Started.");
            _ComLink.Stop();
            _Sch.Terminate();
            _Sch = null;
            _Buffer.Terminate();
            _Buffer = null;
            RcDLog.Logger.LogEvent(LogEventType.Completed, "===== EvlaLinHidDevice>Terminate: Terminated successfully. =====");
        }

        #region "Driver SndMessage"
        public void SendMsg(DataRequest Rqst, CancellationToken CancelToken)
        {
            if (Rqst.Data != null)
            {
               // Data is formatted with a flag that is true only for ReadMem requests.
               Rqst.Data.Format((Rqst.Type == RequestTypeEnum.ReadMem));
            }
            // The second retry count is VerAttemps, not VerReadAttemps.
            Tracker T = new Tracker(Rqst, _RwAttemps, VerAttemps, CancelToken);
            _Sch.AddNewMessage(T);
        }
    #endregion

    #region "Driver"

        public void MessageRecieved(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType, PriorityEnum Priority)
        {
            // The branch uses the request's own Priority, not the Priority argument. Priority1
            // replies stay inside this class and never reach the factory's MessageUpdate.
            if (Dr.Priority == PriorityEnum.Priority1)
            {
               DriverMessageRecieved(DeviceId, Dr, UpdateType);
            }
            else
            {
               SendMessageEvent(DeviceId, Dr, UpdateType);
            }
        }

        public void Sch_ProgressUpdate(Object Sender, EventArgs e)
        {
            SendProgressUpdateEvent(Sender as Scheduler);
        }

        #region "DriverComLink"
        /// <summary>
        /// UsbAdded and UsbAddedExisted differ only in the status they report: Added versus Update.
        /// </summary>
        public override void UsbAdded()
        {
            _ComLink.Start();
            SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Added);
        }

        public override void UsbAddedExisted()
        {
            _ComLink.Start();
            SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Update);
        }

        public override void UsbRemoved()
        {
            // The state is set to Removed before Reset, so a send error raised while the buffer
            // shuts down is ignored by DriverCommLost and SendErrorCallback.
            _Info.DeviceState = sDeviceInfo.DeviceStateEnum.Removed;
            Reset();
            SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Removed);
        }

        void Reset()
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinHidDevice>Reset: Started.");
            _ComLink.Stop();
            // The scheduler is told the device is unavailable but is kept, unlike in Terminate, so
            // the same object serves the device when it returns.
            _Sch.DeviceNotAvailable();
            _Buffer.Terminate();
            // DriverCommLost is attached again after Terminate, so send errors on the buffer's
            // next use are still reported.
            _Buffer.SendError += DriverCommLost;
            RcDLog.Logger.LogEvent(LogEventType.Completed, "EvlaLinHidDevice>Reset: Finished.");
        }

        void DriverCommLost(Object sender, IBufferErrorEventArgs e)
        {
            RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinHidDevice>DriverCommLost. Device {0}. Error: {1}.", DeviceId, e.Error);
            if (_Info.DeviceState == sDeviceInfo.DeviceStateEnum.Removed)
            {
                RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinHidDevice>DriverCommLost. Device was removed.");
                 return;
            }
            // Only IoError starts recovery; any other send error is only logged.
            if (e.Error == BufPacketSendErr.IoError)
            {
                _Sch.DeviceNotAvailable();
                RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinHidDevice>DriverCommLost. IoError delay started. Device {0}", DeviceId);
                // Recovery runs in a continuation once Delay.Start(1000) completes, not on the
                // thread that raised the error.
                Delay.Start(1000).ContinueWith(prevTask => SendErrorCallback());
            }
        }

        void SendErrorCallback()
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinHidDevice>SendErrorCallback started. Device {0}", DeviceId);
            // Checked again because the device may have been removed during the delay.
            if (_Info.DeviceState == sDeviceInfo.DeviceStateEnum.Removed)
            {
                RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinHidDevice>SendErrorCallback. Device was removed.");
                return;
            }
            // FileOpenFail stays until a later OK reply in DriverMessageRecieved sets Ready.
            _Info.DeviceState = sDeviceInfo.DeviceStateEnum.FileOpenFail;
            _Buffer.Terminate();
            _Buffer.SendError += DriverCommLost;
            SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Update);
            RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinHidDevice>SendErroCallback. Attempting to reconnect.");
            _ComLink.Start();
        }
    #endregion
    
    #region "DriverMessageRecieved"

        /// <summary>
        /// Handles replies to Priority1 requests. OK parses the identity data and sets Ready, and
        /// Error sets NoComms; any other update type is only logged and raises no device update
        /// event.
        /// </summary>
        void DriverMessageRecieved(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
        {
            if (UpdateType == MessageUpdateType.OK)
            {
                RcDLog.Logger.LogEvent(LogEventType.Test, "EvlaLinHidDevice>DriverMessageRecieved: Update OK.  DataRequest Id is {0}.  Device is {1}.",
                        Dr.GetId, DeviceId);
                HidIxriLixMessage(_Info, Dr, UpdateType);
                // Ready is set after parsing, so the update event below reports the new identity
                // data together with the state.
                _Info.DeviceState = sDeviceInfo.DeviceStateEnum.Ready;

            }
            else if (UpdateType == MessageUpdateType.Error)
            {
                _Info.DeviceState = sDeviceInfo.DeviceStateEnum.NoComms;
                RcDLog.Logger.LogEvent(LogEventType.Warning, "EvlaLinHidDevice>DriverMessageRecieved: Update Error.  DataRequest Id is {0}.  Device is {1}.",
                        Dr.GetId, DeviceId);
            }
            else
            {
                RcDLog.Logger.LogEvent(LogEventType.Warning, "EvlaLinHidDevice>DriverMessageRecieved: Comm issue: {0}.", UpdateType);
            }

            if (UpdateType == MessageUpdateType.OK || UpdateType == MessageUpdateType.Error)
            {
                SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Update);
            }

        } 
    #endregion

    #region "SendDriverMessage"

        private void SendMessageEvent(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
        {
            _IHaveUpdate.MessageUpdate(DeviceId, Dr, UpdateType);
            RcDLog.Logger.LogEvent(LogEventType.Information, "RcDriver>SendMessageEvent: DataRequest Id is {0}.  Device is {1}. Update type is {2}.",
                   Dr.GetId, DeviceId, UpdateType);
        }

        private void SendProgressUpdateEvent(Scheduler Sch)
        {
            _IHaveUpdate.ProgressUpdate(_Info.DeviceId, Sch.CurrentRequest, Sch.CurrentProgress);
        }

        private void SendDeviceUpdateEvent(int DeviceId, DevEvtStatus Status)
        {
            _IHaveUpdate.DeviceInfoUpdate(DeviceId, Status);
        }

        private void HidIxriLixMessage(sDeviceInfo Device, DataRequest Dr, MessageUpdateType UpdateType)
        {
            if(UpdateType == MessageUpdateType.Error)
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinHidDevice>HidIxriLixMessage. Error getting device hw/fw/serial info.");
                return;
            }
            if(UpdateType == MessageUpdateType.OK)
            {
                // For these product IDs, TgProIdData reads the identity data from memory section
                // 1; every other ID uses fixed byte offsets in the first data item.
                if (Device.Pid == 0x600 || Device.Pid == 0x601 || 
                    Device.Pid == 0x602 ||
                    Device.Pid == 0x200)
                {
                    TgProIdData.Populate(Device, Dr.Data.GetSectionData(EMemType.Mem, 1));
                }
                else
                {
                    // Byte layout of the first item: bytes 0–1 hold the hardware major and minor,
                    // 4–6 the firmware major, minor and revision, and 10–16 the seven serial
                    // bytes, so at least 17 bytes are needed.
                    Device.DeviceFirmwareVersion = CreateDeviceFwVerStr(Dr.Data[0].Data.Bytes[4],
                        Dr.Data[0].Data.Bytes[5], Dr.Data[0].Data.Bytes[6]);
                    Device.DeviceHardwareVersion = CreateDeviceHwVerStr(Dr.Data[0].Data.Bytes[0],
                        Dr.Data[0].Data.Bytes[1]);

                   byte[] serbytes = new byte[7];
                    Array.Copy(Dr.Data[0].Data.Bytes, 10, serbytes, 0, 7);
                    Device.DeviceSerialNumber = CreateDeviceSerialStr(serbytes);
                }
            }
        }

        private FwVersion CreateDeviceFwVerStr(byte major, byte minor, byte revision)
        {
            // A 0xff major or minor gives null. A 0xff revision alone gives a two-part version,
            // e.g. (3, 7, 0xff) gives FwVersion(3, 7).
            if (major == 0xff || minor == 0xff)
            {
                return null;
            }
            if (revision != 0xff)
            {
                return new FwVersion(major, minor, revision);
            }
            return new FwVersion(major, minor);
        }

        private string CreateDeviceHwVerStr(byte major, byte minor)
        {
                if (major == 0xff || minor == 0xff)
                {
                    return null;
                }
                // The minor part is padded to at least two digits: (2, 5) gives "2.05" and (2, 12)
                // gives "2.12".
                String ver = major.ToString() + ".";
                if (minor < 10) ver += "0";
                ver += minor.ToString();
                return ver;
        }

        private string CreateDeviceSerialStr(byte[] serialbytes)
        {
            if (serialbytes.Length != 7)
            {
                return null;
            }
            // A 0xff last byte makes the whole serial null.
            if(serialbytes[6] == 0xff)
            {
                return null;
            }
            string S = null;
            // Each byte other than 0xff is appended as unpadded decimal, so {1, 23, 0xff, 4, 5, 6,
            // 7} gives "1234567".
            for (int i = 0; i < serialbytes.Length; i++)
            {
                if (serialbytes[i] != 0xff)
                {
                    S += serialbytes[i].ToString();
                }
            }
            return S;
        }

        #endregion
        #endregion

        #region "IDataMonSource"

        /// <summary>
        /// Both IDataMonSource members delegate to the DataMonSource fed by the secondary buffer
        /// stream.
        /// </summary>
        public string GetViewAsString()
        {
            return _dataMonSrc.GetViewAsString();
        }

        public Val GetVal(PropertyId property)
        {
            return _dataMonSrc.GetVal(property);
        }
        #endregion
    }
}
