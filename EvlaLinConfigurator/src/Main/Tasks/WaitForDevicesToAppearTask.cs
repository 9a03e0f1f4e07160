/*
 * Waits until exactly one matching device is ready, then records its key, serial number and
 * firmware version for later tasks. Start builds a filtered device collection and a one-shot
 * 10-second timer. Every collection update checks the device count at once, and the timer posts a
 * final check to the UI context that fails the task if the count is still not one. Cancellation is
 * also posted to the UI context, and both handlers first return if the task is no longer
 * InProcess, so only the first outcome sets the result.
 */
using System.Threading;
using EvlaLinConfigurator.GUI.Manager;
using ZenteVel;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using ZenteVel.Versioning;
using EvlaLinConfigurator.Main.Entity;


namespace EvlaLinConfigurator.Main.Tasks
{
	public class WaitForDevicesToAppearTask : TaskBase
	{
		private readonly DeviceCollectionFilter _Dcf;
		private DeviceCollection _AvailableDevices;
		/// <summary>
		/// Callback fills this in with the device that was found; the properties below return these
		/// same objects, so callers should read them after the task finishes.
		/// </summary>
		private readonly DeviceIdent _Before;
		private readonly FwVersion _BeforeVer;
		private readonly DeviceIdent _After;
		private readonly bool _NeedsConfig;
		private Timer _TimeoutTimer;

		public WaitForDevicesToAppearTask(DeviceCollectionFilter Filter, string FirmwareDeviceKey, bool NeedsConfig)
		{
			_Dcf = Filter;
			_Before = new DeviceIdent();
			_BeforeVer = new FwVersion();
			// The firmware key given here is kept; Callback fills the key only when it is null,
			// and always sets the serial number.
			_After = new DeviceIdent() { Key = FirmwareDeviceKey };
			_NeedsConfig = NeedsConfig;
		}

		/// <summary>
		/// Use this function to retrieve the information about the device, prior to the
		/// update event.
		/// </summary>
		public DeviceIdent DeviceToUpgrade
		{
			get { return _Before; }
		}

		/// <summary>
		/// Use to check what the version was before the update.
		/// </summary>
		public FwVersion DeviceToUgradeVersion
		{
			get { return _BeforeVer; }
		}

		/// <summary>
		/// Use this function to retrieve the information regarding the version of
		/// firmware that is on the device.
		/// </summary>
		public DeviceIdent DeviceAfterUpgrade
		{
			get { return _After; }
		}

		private void AvailableDevices_Update(object sender, DeviceView.DeviceViewUpdateEventArgs e)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"WaitForDevicesToAppearTask>_AvailableDevices_Update: Started.");
			Callback(false);
		}

		private void TimeOutTimer_Callback(object stateInfo)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"WaitForDevicesToAppearTask>TimeOutTimer_Callback: Started.");
			UiContext.CurrentContext.Post(o => Callback(true), null);
		}

		private void Callback(bool TimedOut)
		{
			if (_Result != TaskResult.InProcess)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"WaitForDevicesToAppearTask>Callback: Task already complete. Exit.");
				return;
			}
			// Success needs exactly one ready device, counted under DeviceSelAllowed; zero or
			// several keep the task waiting until the timeout.
			if (_AvailableDevices.GetNumOfReadyDevices() == 1)
			{
				DeviceIdent aftId = _AvailableDevices.GetReadyDevices()[0];
				_Before.Key = aftId.Key;
				_Before.SerialNumber = aftId.SerialNumber;
				//	Get the version number from this device		
				_BeforeVer.Change(DeviceEntity.GetDeviceEntity(_Before).FirmwareFwVersion);

				if (_After.Key == null)
					_After.Key = _Before.Key;
				_After.SerialNumber = aftId.SerialNumber;

				_Result = TaskResult.Success;
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"WaitForDevicesToAppearTask>Callback: One valid device detected.");
				OnUpdate(TaskUpdateType.Finished);
			}
			else if (TimedOut)
			{
				// On timeout, more than one ready device gives DeviceWaitMultDevices, and none
				// gives DeviceWaitTimeout.
				_Error = (_AvailableDevices.GetNumOfReadyDevices() > 1) ? (int) Err.DeviceWaitMultDevices : (int) Err.DeviceWaitTimeout;
				_Result = TaskResult.Fail;
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"WaitForDevicesToAppearTask>Callback: Timeout.");
				OnUpdate(TaskUpdateType.Finished);
			}

			// Once a result is set, the timer and the device collection are released.
			if (_Result != TaskResult.InProcess)
			{
				_TimeoutTimer.Dispose();
				_AvailableDevices.Dispose();
			}
		}

		private void Cancelled()
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"WaitForDevicesToAppearTask>Cancelled: Started.");
			UiContext.CurrentContext.Post(o => CancelledCallback(), null);
		}

		private void CancelledCallback()
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"WaitForDevicesToAppearTask>CancelledCallback: Started.");

			if (_Result != TaskResult.InProcess)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"WaitForDevicesToAppearTask>CancelledCallback: Task already complete. Exit.");
				return;
			}
			_Result = TaskResult.Fail;
			_Error = (int) Err.CanceledByUiUser;
			OnUpdate(TaskUpdateType.Finished);
		}

		public override void Start(ITask Source, CancellationToken Token)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"WaitForDevicesToAppearTask>Start: Started.");
			_Cancel = Token;

			if (_Cancel.IsCancellationRequested)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"WaitForDevicesToAppearTask>Start: User Cancelled.");
				_Result = TaskResult.Fail;
				_Error = (int) Err.CanceledByUiUser;
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			Log.Logger.LogEvent(LogEventType.Information, 0,
				"WaitForDevicesToAppearTask>Start: Begin.");
			_Cancel.Register(Cancelled);

			//	The device collection needs to be updated here
			_AvailableDevices = new DeviceCollection(DeviceEntity.DeviceList, _Dcf);
			// Without NeedsConfig, a device that has no configuration also counts as ready; with
			// it, only fully ready devices count.
			if (!_NeedsConfig)
				_AvailableDevices.DeviceSelAllowed = DeviceSelectionStates.Ready | DeviceSelectionStates.NoConfig;
			else
				_AvailableDevices.DeviceSelAllowed = DeviceSelectionStates.Ready;

			_AvailableDevices.Update += AvailableDevices_Update;

			//	Start the timer
			_TimeoutTimer = new Timer(TimeOutTimer_Callback, null, 10000, Timeout.Infinite);
			_Result = TaskResult.InProcess;
		}
	}
}
