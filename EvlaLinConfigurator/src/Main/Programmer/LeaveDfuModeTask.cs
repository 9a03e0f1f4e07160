using System;
using System.Threading;
using System.Threading.Tasks;
using EvlaLinConfigurator.Library;
using EvlaLinConfigurator.Main.Entity;
using ZenteVel;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using ZenteVel.Utility;

namespace EvlaLinConfigurator.Main.Programmer
{
	
	public class LeaveDfuModeTask : TaskBase
	{
		/// <summary>
		/// 120000 ms = 120 s, matching the DeviceInDfuFor120Seconds error.
		/// </summary>
		private const int WAIT_DFU_DELAY = 120000;
		private DeviceIdent _DeviceId;

		public LeaveDfuModeTask(DeviceIdent DeviceId)
		{
			_DeviceId = DeviceId;
		}
		
		public override void Start(ITask Source, CancellationToken Token)
		{
			if (Token.IsCancellationRequested)
			{
				_Result = TaskResult.Fail;
				_Error = (int)Err.CancelledByUserWarn;
				// return to the main task, canceling as requested
				OnUpdate(TaskUpdateType.Finished);
				return;
			}
			_Result = TaskResult.InProcess;
			Log.Logger.LogEvent(LogEventType.Information, 0, "LeaveDfuModeTask>Start: Put device back in HID mode.");
			DfuUtil.LeaveDfuMode();

			// Polls every 1000 ms for up to 120 s; Ready and NoConfig both count as out of
			// firmware-update mode.
			var tmrCheck = new CheckTimer(1000, WAIT_DFU_DELAY,
				() => {return (DeviceEntity.GetStatus(_DeviceId) == DeviceStatus.Ready) ||
				            (DeviceEntity.GetStatus(_DeviceId) == DeviceStatus.NoConfig);
				}
				);

			// The continuation runs on the UI scheduler, so result fields are set on the UI
			// thread.
			tmrCheck.Start(Token).ContinueWith(prevTask =>
			{
				//	Make sure it doesn't get garbage collected until at completion
				Log.Logger.LogEvent(LogEventType.Information, 0, "LeaveDfuModeTask>Start: CheckTimer task finished.");
				GC.KeepAlive(tmrCheck);

				if (prevTask.IsCanceled)
				{
					_Result = TaskResult.Fail;
					_Error = (int)Err.CanceledByUiUser;
					Log.Logger.LogEvent(LogEventType.Information, 0, "LeaveDfuModeTask>Start: Task has been cancelled.");
				}
				else if (prevTask.Result) {
					//	The device is now in HID mode
					_Result = TaskResult.Success;
					Log.Logger.LogEvent(LogEventType.Information, 0, "LeaveDfuModeTask>Start: Device is now in HID mode.");
				}
				else {
					_Result = TaskResult.Fail;
					// A timeout occurred and the device did not go to HID
					// mode.  Goodbye, we have failed...
					_Error = (int)Err.DeviceInDfuFor120Seconds;
					Log.Logger.LogEvent(LogEventType.Error, 0, "LeaveDfuModeTask>Start: Device did not go back into HID mode.");
				}

				Log.Logger.LogEvent(LogEventType.Information, 0, "LeaveDfuModeTask>Start: Notify TaskGroup. Exit.");
				//	Notify the task group we're done
				UiContext.CurrentContext.Post(o => OnUpdate(TaskUpdateType.Finished), null);
			}, UiContext.CurrentSch);
		}
	}
}
