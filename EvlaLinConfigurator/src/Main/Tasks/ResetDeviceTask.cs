/*
 * Sends a reset command to a device through a device entity task and mirrors that task's outcome.
 * A failed reset becomes ResetDeviceAfterUpdateFailed, and anything else becomes success. Start
 * attaches ResetDeviceFinished to the entity task before starting it, and this task finishes only
 * when that handler sees the entity task's Finished update.
 */
using System.Threading;
using EvlaLinConfigurator.Main.Entity;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Tasks;


namespace EvlaLinConfigurator.Main.Tasks
{
	internal class ResetDeviceTask : TaskBase
	{
		private DeviceIdent _DeviceId;
		private ITask _DeviceEntityTask;
		public ResetDeviceTask(DeviceIdent DeviceId)
		{
			_DeviceId = DeviceId;
		}

		private void ResetDeviceFinished(object sender, TaskUpdateEventArgs e)
		{
			// Intermediate updates from the entity task are logged and ignored.
			if (e.Reason != TaskUpdateType.Finished)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"ResetDeviceTask>ResetDeviceFinished: Not finished.");
				return;
			}
			//	Device entity says it was a failure.
			if (((ITask) sender).TaskStatus() == TaskResult.Fail)
			{
				_Error = (int) Err.ResetDeviceAfterUpdateFailed;
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"ResetDeviceTask>ResetDeviceFinished: Error: {0}.", _Error);
				_Result = TaskResult.Fail;
			}
			else
			{
				_Result = TaskResult.Success;
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"ResetDeviceTask>ResetDeviceFinished: Success.");
			}
			OnUpdate(TaskUpdateType.Finished);
		}

		public override void Start(ITask Source, CancellationToken Token)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"ResetDeviceTask>Start: Entered.");

			_Cancel = Token;

			// A token that is already cancelled finishes the task at once, without sending the
			// reset.
			if (_Cancel.IsCancellationRequested)
			{
				_Result = TaskResult.Fail;
				_Error = (int) Err.CanceledByUiUser;
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"ResetDeviceTask>Start: Canceled.");
				OnUpdate(TaskUpdateType.Finished);
				return;
			}
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"ResetDeviceTask>Start: Send command to reset device.");
			//	Send a command to reset the device.
			_DeviceEntityTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.ResetDevice);
			_DeviceEntityTask.Update += ResetDeviceFinished;
			_DeviceEntityTask.Start(null, _Cancel);
			_Result = TaskResult.InProcess;
		}
	}
}
