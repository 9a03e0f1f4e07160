using System;
using IxriLix.Buffers;
using IxriLix.Device_Factory;
using IxriLix.Main;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Logging;
using IxriLix.Main.Sch;
using IxriLix.Protocols;
using ZenteVel.Logging;
using ZenteVel.Versioning;
using System.Threading;
using System.Threading.Tasks;
using ZalnoRix.Buffers;

namespace IxriLix.Device.FtdiUsb
{
	/// <summary>
	/// Driver for one GSC400 device: owns its scheduler, FTDI buffer and connection helper, and
	/// routes replies either to the driver itself or to the factory.
	/// </summary>
	public class GSC400FtdiUsbDevice : UsbDevice
	{
		/// <summary>
		/// Retry counts handed to every Tracker built in SendMsg; they are static, so every device
		/// instance shares them.
		/// </summary>
		private static byte _RwAttemps = 3;
		private static byte _VerReadAttemps = 3;
		private static byte _VerAttemps = 3;

		/// <summary>
		/// The scheduler.
		/// </summary>
		private Scheduler _Sch;

		/// <summary>
		/// Driver communication link.
		/// </summary>
		private ReadyComGSC400 _ComLink;

		/// <summary>
		/// FTDI buffer object.
		/// </summary>
		private GSC400FtdiBuffer _Buffer = new GSC400FtdiBuffer();

		/// <summary>
		/// To communicate to the factory that FTDI Device has messages to send.
		/// </summary>
		private IDeviceHasUpdate _IHaveUpdate;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="DeviceInfo">Driver Device information structure.</param>
		/// <param name="FactoryUpdateMeans">Factory means to send messages to any recipient.</param>
		public GSC400FtdiUsbDevice(sDeviceInfo DeviceInfo, IDeviceHasUpdate FactoryUpdateMeans)
		{
			_Info = DeviceInfo;
			_IHaveUpdate = FactoryUpdateMeans;

			// The scheduler reports back through MessageRecieved and Sch_ProgressUpdate, so both
			// must keep working before the buffer and protocol exist.
			_Sch = Scheduler.Create(_Info.DeviceId, MessageRecieved, Sch_ProgressUpdate);

			// Initiate buffer.
			_Buffer = new GSC400FtdiBuffer();
			// Buffer send errors come back through DriverCommLost, which decides whether to
			// reconnect.
			_Buffer.SendError += DriverCommLost;

			// Create a protocol instance.
			GSC400Com Com = new GSC400Com();
			// The protocol writes through this buffer and the scheduler drives the protocol, so
			// the buffer must exist before either is initialised.
			Com.Init(_Buffer);
			_Sch.Init(Com);
			// Built last because ReadyComGSC400 reads Sch and Buffer from this instance.
			_ComLink = new ReadyComGSC400(this);
		}

		/// <summary>
		/// Return the Sch instance.
		/// </summary>
		internal Scheduler Sch
		{
			get { return _Sch; }
			set { _Sch = value; }
		}

		/// <summary>
		/// Return Buffer instance.
		/// </summary>
		internal IBuffer Buffer
		{
			get { return _Buffer; }
		}

		/// <summary>
		/// Receive Sch send progress event.
		/// </summary>
		/// <param name="Sender"></param>
		/// <param name="e"></param>
		public void Sch_ProgressUpdate(object Sender, EventArgs e)
		{
			SendProgressUpdateEvent(Sender as Scheduler);
			return;
		}
		/// <summary>
		/// Tracker instance to request from FTDI Buffer with a message cancellation capability.
		/// </summary>
		/// <param name="Rqst"></param>
		/// <param name="CancelToken"></param>
		public void SendMsg(DataRequest Rqst, CancellationToken CancelToken)
		{
			// Requests with no data are queued without formatting; read requests are formatted
			// with the read flag set.
			if (Rqst.Data != null)
				Rqst.Data.Format(Rqst.Type == RequestTypeEnum.ReadMem);

			// Create a message tracker instance.
			Tracker Track = new Tracker(Rqst, _RwAttemps, _VerAttemps, CancelToken);

			_Sch.AddNewMessage(Track);
			return;
		}

		/// <summary>
		/// Device Sch unit has received a message either from the driver or from the protocol unit.<br/>
		/// This method allows the driver to separate between the driver/protocol unit either sending out
		/// its messages to the instantiating source whether it was a directed or broadcast request.<br/><br/>
		/// Driver is allowed to not send the message to the instantiating source whether it was
		/// requested by the EvlaLin to provide information to allow for the ready notification action.
		/// Protocol messages are always sent out 
		/// </summary>
		/// <param name="DeviceId">Device transmitting the message.</param>
		/// <param name="Dr">Data Request message.</param>
		/// <param name="UpdateType">Update type.</param>
		/// <param name="Priority">Priority (scheduled later).</param>
		public void MessageRecieved(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType, PriorityEnum Priority)
		{
			// Check for priority: internal driver or protocol.
			if (Dr.Priority == PriorityEnum.Driver)
			{
				// Driver-priority replies (device info requests from ReadyComGSC400) stay inside
				// the driver and are never forwarded to the host.
				DriverMessageRecieved(DeviceId, Dr, UpdateType);
				return;
			}

			// Send the message to the external caller.
			SendMessageEvent(DeviceId, Dr, UpdateType);
			return;
		}

		#region Abstract Device methods.
		/// <summary>
		/// Abstract method implementation.
		/// </summary>
		public override void UsbAdded()
		{
			// Connecting first means the Added event may go out while a reconnect delay is still
			// pending.
			_ComLink.Start();
			SendDeviceUpdateEvent(this.DeviceId, DevEvtStatus.Added);
			return;
		}

		/// <summary>
		/// Aparrently HID USB device Added event is recieved after the device was added already.
		/// </summary>
		public override void UsbAddedExisted()
		{
			// Marked Detected before starting, because the connect attempt overwrites the state
			// with Detected or FileOpenFail.
			this.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Detected;
			_ComLink.Start();
			SendDeviceUpdateEvent(this.DeviceId, DevEvtStatus.Update);
			return;
		}

		/// <summary>
		/// Abstract method implementation.
		/// </summary>
		public override void UsbRemoved()
		{
			// Set to Removed before Reset, so buffer errors raised while tearing down are ignored
			// by DriverCommLost and SendErrorCallback.
			this.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.Removed;
			this.Reset();
			SendDeviceUpdateEvent(this.DeviceId, DevEvtStatus.Removed);
			return;
		}

		/// <summary>
		/// Abstract method implementation.
		/// </summary>
		public override void Terminate()
		{
			RcDLog.Logger.LogEvent(LogEventType.Function, 0, "GSC400FtdiUsbDevice>Terminate: Started.");

			// Terminate the driver-device link.
			_ComLink.Stop();

			// Terminate Sch thread.
			_Sch.Terminate();
			// After Terminate the instance cannot be reused; Reset or a pending callback would hit
			// a null scheduler or buffer.
			_Sch = null;

			// Terminate the Buffer thread.
			_Buffer.Terminate();
			_Buffer = null;

			RcDLog.Logger.LogEvent(LogEventType.TerminationIssue, 0, "===== GSC400FtdiUsbDevice>Terminate: Terminated successfully. =====");
			return;
		}

		/// <summary>
		/// Reset the Usb device.
		/// </summary>
		public void Reset()
		{
			RcDLog.Logger.LogEvent(LogEventType.Function, 0, "GSC400FtdiUsbDevice>Reset: Started.");

			// Stop the communication to the device.
			_ComLink.Stop();

			// Stop calling scheduler from within.
			_Sch.DeviceNotAvailable();

			// Reset HID buffer.
			_Buffer.Terminate();
			// Re-subscribed after Terminate so the next connection still reports errors to
			// DriverCommLost.
			_Buffer.SendError += DriverCommLost;

			RcDLog.Logger.LogEvent(LogEventType.TerminationIssue, 0, "GSC400FtdiUsbDevice>Reset: Finished.");
			return;
		}
		#endregion

		/// <summary>
		/// Callback method indicates the device is not connected or removed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DriverCommLost(object sender, IBufferErrorEventArgs e)
		{
			RcDLog.Logger.LogEvent(LogEventType.Fatal, 0, "GSC400FtdiUsbDevice>DriverCommLost. Device {0}. Error: {1}.", DeviceId, e.Error);
			// Errors after removal are expected and must not start a reconnect.
			if (this.DeviceInfo.DeviceState == sDeviceInfo.DeviceStateEnum.Removed)
			{
				RcDLog.Logger.LogEvent(LogEventType.Function, 0, "GSC400FtdiUsbDevice>DriverCommLost. Device was removed.");
				return;
			}

			// This error could be a valid disconnect or a glitch.
			if (e.Error == BufPacketSendErr.IoError)
			{
				// Stops the scheduler at once so no further requests go to the link while waiting.
				_Sch.DeviceNotAvailable();

				// Device was likely a valid disconnect as the driver was connected to it.
				// Delay 1 second before trying to recconect as the device might be reconnecting.
				RcDLog.Logger.LogEvent(LogEventType.Fatal, 0, "GSC400FtdiUsbDevice>DriverCommLost. IoError delay started. Device {0}", DeviceId);
				// Errors other than IoError are only logged; only IoError leads to the one-second
				// wait and a reconnect attempt.
				Delay.Start(1000).ContinueWith((Task<bool> prevTask) => { SendErrorCallback(); });
			}
		}

		private void SendErrorCallback()
		{
			RcDLog.Logger.LogEvent(LogEventType.Function, 0, "GSC400FtdiUsbDevice>SendErrorCallback started. Device {0}", DeviceId);
			// Checked again because the device may have been removed during the one-second wait.
			if (this.DeviceInfo.DeviceState == sDeviceInfo.DeviceStateEnum.Removed)
			{
				RcDLog.Logger.LogEvent(LogEventType.Function, 0, "GSC400FtdiUsbDevice>SendErrorCallback. Device was removed.");
				return;
			}

			// Device was not removed. This was a glitch. Attempt to reconnect.
			this.DeviceInfo.DeviceState = sDeviceInfo.DeviceStateEnum.FileOpenFail;

			// Reset HID buffer.
			_Buffer.Terminate();
			// Terminating the buffer and subscribing again gives the next Init a fresh error
			// handler, as in Reset.
			_Buffer.SendError += DriverCommLost;

			// The host sees FileOpenFail until the next connect attempt changes the state.
			SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Update);
			RcDLog.Logger.LogEvent(LogEventType.Function, 0, "GSC400FtdiUsbDevice>SendErroCallback. Attempting to reconnect.");

			_ComLink.Start();
			return;
		}

		/// <summary>
		/// A message has been recieved by the internal driver like: Get Device status response.
		/// </summary>
		/// <param name="DeviceId">Device transmitting the response.</param>
		/// <param name="Dr">The Data Request response.</param>
		/// <param name="UpdateType">Update type.</param>
		private void DriverMessageRecieved(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
		{
			if (UpdateType == MessageUpdateType.Ok)
			{
				RcDLog.Logger.LogEvent(LogEventType.Comment, 0, "EvlaLinHidDevice>DriverMessageRecieved: Update OK.  DataRequest Id is {0}.  Device is {1}.", Dr.GetId, DeviceId);
				GSC400FtdiDriverMessage(_Info, Dr, UpdateType);
				// Set to Ready only after the info fields are filled, so a Ready device already
				// carries its versions and serial.
				_Info.DeviceState = sDeviceInfo.DeviceStateEnum.Ready;
			}
			else if (UpdateType == MessageUpdateType.Error)
			{
				_Info.DeviceState = sDeviceInfo.DeviceStateEnum.NoComms;
				RcDLog.Logger.LogEvent(LogEventType.Error, 0, "EvlaLinHidDevice>DriverMessageRecieved: Update Error.  DataRequest Id is {0}.  Device is {1}.", Dr.GetId, DeviceId);
			}
			else
				RcDLog.Logger.LogEvent(LogEventType.Error, 0, "EvlaLinHidDevice>DriverMessageRecieved: Comm issue: {0}.", UpdateType);

			// Other update types leave the state alone and send no device update.
			if (UpdateType == MessageUpdateType.Ok || UpdateType == MessageUpdateType.Error)
				SendDeviceUpdateEvent(DeviceId, DevEvtStatus.Update);

			return;
		}

		private void SendMessageEvent(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
		{
			_IHaveUpdate.MessageUpdate(DeviceId, Dr, UpdateType);
			RcDLog.Logger.LogEvent(LogEventType.Function, 0, "RcDriver>SendMessageEvent: DataRequest Id is {0}.  Device is {1}. Update type is {2}.", Dr.GetId, DeviceId, UpdateType);
			return;
		}

		/// <summary>
		/// Send message progress update event from the process command.
		/// </summary>
		/// <param name="Sch"></param>
		private void SendProgressUpdateEvent(Scheduler Sch)
		{
			_IHaveUpdate.ProgressUpdate(_Info.DeviceId, Sch.CurrentRequest, Sch.CurrentProgress);
			return;
		}

		private void SendDeviceUpdateEvent(int DeviceId, DevEvtStatus Status)
		{
			_IHaveUpdate.DeviceInfoUpdate(DeviceId, Status);
			return;
		}

		/// <summary>
		/// Message recieved for internal device message.
		/// </summary>
		/// <param name="Device"></param>
		/// <param name="Dr"></param>
		/// <param name="UpdateType"></param>
		private void GSC400FtdiDriverMessage(sDeviceInfo Device, DataRequest Dr, MessageUpdateType UpdateType)
		{
			if (UpdateType == MessageUpdateType.Error)
			{
				RcDLog.Logger.LogEvent(LogEventType.Fatal, 0, "GSC400FtdiUsbDevice>HidIxriLixMessage. Error getting device hw/fw/serial info.");
				return;
			}

			byte[] IdBytes;
			if (UpdateType == MessageUpdateType.Ok)
			{
				// Reply layout: segment 0 bytes 0-1 are the hardware version, bytes 2-3 the
				// firmware major and minor, bytes 10-16 the serial; the firmware revision is byte
				// 0 of segment 1.
				Device.DeviceFirmwareVersion = CreateDeviceFwVerStr(Dr.Data[0].Data.Bytes[2], Dr.Data[0].Data.Bytes[3], Dr.Data[1].Data.Bytes[0]);
				Device.HidFirmwareVersion = Device.DeviceFirmwareVersion;
				Device.DeviceHardwareVersion = CreateDeviceHwVerStr(Dr.Data[0].Data.Bytes[0], Dr.Data[0].Data.Bytes[1]);
				IdBytes = new byte[7];
				// Copies seven bytes from offset 10, so segment 0 must hold at least 17 bytes; the
				// request asks for 0x11, which is 17.
				Array.Copy(Dr.Data[0].Data.Bytes, 10, IdBytes, 0, 7);
				Device.DeviceSerialNumber = CreateDeviceSerialStr(IdBytes);
				// The serial DeviceEntity matches and names the controller by, as for a HID one.
				int Serial;
				int.TryParse(Device.DeviceSerialNumber, out Serial);
				Device.HidSerialNumber = Serial;
			}
		}

		/// <summary>
		/// Create the device software version out of the recieved bytes.
		/// </summary>
		/// <param name="major"></param>
		/// <param name="minor"></param>
		/// <param name="revision"></param>
		/// <returns></returns>
		private FwVersion CreateDeviceFwVerStr(byte major, byte minor, byte revision)
		{
			// A major or minor of 0xFF means no version, and null is returned; a revision of 0xFF
			// only drops the revision.
			if (major == 0xFF || minor == 0xFF)
				return null;

			if (revision != 0xff)
				return new FwVersion(major, minor, revision);

			return new FwVersion(major, minor);
		}

		/// <summary>
		/// Create the device hardware version out of the recieved bytes.
		/// </summary>
		/// <param name="major"></param>
		/// <param name="minor"></param>
		/// <returns></returns>
		private string CreateDeviceHwVerStr(byte major, byte minor)
		{
			if (major == 0xFF || minor == 0xFF)
				return null;

			// Set major.
			string HwVer = major.ToString() + ".";

			// Minor is padded to two digits, so 2 and 5 give "2.05" and 2 and 12 give "2.12"; a
			// minor of 100 or more gives three digits.
			if (minor < 10)
				HwVer += "0";

			HwVer += minor.ToString();

			return HwVer;
		}

		/// <summary>
		/// Create the device serial number out of the recieved bytes.
		/// </summary>
		/// <param name="serialbytes"></param>
		/// <returns></returns>
		private string CreateDeviceSerialStr(byte[] serialbytes)
		{
			if (serialbytes.Length != 7)
				return null;

			// The last byte being 0xFF means there is no serial, and null is returned.
			if (serialbytes[6] == 0xFF)
				return null;

			string SerNum = null;

			// Each byte that is not 0xFF is added as decimal text with no separator or padding, so
			// {1,23,4} gives "1234".
			for (int x = 0; x < serialbytes.Length; x++)
			{
				if (serialbytes[x] != 0xFF)
					SerNum += serialbytes[x].ToString();
			}

			return SerNum;
		}
	}
}
