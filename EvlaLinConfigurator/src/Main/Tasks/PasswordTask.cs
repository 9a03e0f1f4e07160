/*
 * Reads a device's password area, asks the user to authenticate against it, and resets the device
 * to its default configuration when authentication fails. Start launches a report read, and its
 * Update event leads to PasswordTaskGroupFinished, which hands the password and attempt count to
 * the authenticator. The authenticator's callback, PasswordAuthenticationFinished, either finishes
 * the task or starts a read, default and write task group. Whichever handler ends the chain calls
 * OnUpdate, so the result is only final after the Finished update.
 */
using System.Threading;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using ZalnoRix.Main;


namespace EvlaLinConfigurator.Main.Tasks
{
	//	This is used to kick off the password checking proceedure 
	//	and update the configuration should the password check fail.
	public class PasswordTask : TaskBase
	{
		private PasswordAuthenticator _Authentication;
		private DeviceIdent _DeviceId;
		private ITask _ReadTask;

		public PasswordTask(DeviceIdent DeviceId, PasswordAuthenticator Authentication)
		{
			_DeviceId = DeviceId;
			_Authentication = Authentication;
		}

		private void PasswordTaskGroupFinished(object sender, TaskUpdateEventArgs e)
		{
			// Progress updates from the read are ignored; only its final update moves the chain
			// on.
			if (e.Reason != TaskUpdateType.Finished)
				return;
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"PasswordTask>PasswordTaskGroupFinished. Read from device finished.");

			if (((ITask) sender).TaskStatus() == TaskResult.Fail)
			{
				_Error = (int) Err.CannotReadConfigInfoFromDevice;
				_Result = TaskResult.Fail;
				Log.Logger.LogEvent(LogEventType.Error, 0,
					"PasswordTask>PasswordTaskGroupFinished. Could not read info from device.");
				OnUpdate(TaskUpdateType.Finished);
				return;
			}
			Mem inMem = ((ITaskData) sender).GetOutputDs();

			// The password takes 35 bytes from offset 184, and the attempt counter is the byte
			// right after it at 219, matching the 36-byte segment requested in Start.
			byte[] password = DataSegment.GetBytes(inMem.GetSectionData(), 184, 35);
			byte attempts = DataSegment.GetBytes(inMem.GetSectionData(), 219, 1)[0];

			// A counter of 255 means the password is disabled, so the task succeeds without asking
			// the user.
			if (attempts == 255)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"PasswordTask>PasswordTaskGroupFinished. Password is disabled.");
				_Result = TaskResult.Success;

				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			// Any other counter above 10 is treated as 3 attempts: a stored 50 becomes 3, while 7
			// is passed on as is.
			if (attempts > 10)
				attempts = 0x03;

			Log.Logger.LogEvent(LogEventType.Information, 0,
				"PasswordTask>PasswordTaskGroupFinished. Authenticate Password.");
			// The outcome is delivered to PasswordAuthenticationFinished, which sets the result
			// and finishes the task.
			_Authentication.Authenticate(
				DeviceEntity.GetDeviceTypeUserName(_DeviceId.DeviceId),
				_DeviceId.SerialNumber.ToString(),
				password, attempts, PasswordAuthenticationFinished);
		}

		private void PasswordAuthenticationFinished(AuthenticationResult Result)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"PasswordTask>PasswordAuthenticationFinished. Start.");

			if (Result == AuthenticationResult.Authenticated)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"PasswordTask>PasswordAuthenticationFinished. Authenticated OK.");
				_Result = TaskResult.Success;
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			if (Result == AuthenticationResult.UserCanceled)
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"PasswordTask>PasswordAuthenticationFinished. User Canceled.");
				_Result = TaskResult.Fail;
				_Error = (int) Err.CanceledByUiUser;
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			Log.Logger.LogEvent(LogEventType.Information, 0,
				"PasswordTask>PasswordAuthenticationFinished. Authentication failed. Reset settings.");

			//	IMP: Load default config
			ConfigSource cfgSrc = DeviceEntity.GetDeviceEntity(_DeviceId).ConfigSrc;
			// A device without a configuration has no defaults to load: the wrong password
			// still fails the task.
			if (cfgSrc == null)
			{
				_Result = TaskResult.Fail;
				_Error = TaskError.PASSWORD_INVALID;
				OnUpdate(TaskUpdateType.Finished);
				return;
			}
			ConfigXmlInfo cfgInfo = cfgSrc.ConfigInfo;

			// The group runs three tasks in this order: read the device with its current
			// configuration info, load the defaults for that key, then write to the device.
			var groupTask = new TaskGroup(null) { Hidden = true };
			groupTask.AddTask(DeviceEntity.CreateReadTask(_DeviceId, cfgInfo));
			groupTask.AddTask(ConfigUiHost.CreateDefaultTask(cfgInfo.Key));
			groupTask.AddTask(DeviceEntity.CreateTask(_DeviceId, ITaskType.WriteDevice));
			// The group's outcome is not checked, because ResetDeviceTaskGroupFinished fails this
			// task whatever happened.
			groupTask.Finished += ResetDeviceTaskGroupFinished;
			groupTask.Start();
		}

		private void ResetDeviceTaskGroupFinished(object sender, System.EventArgs e)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"PasswordTask>ResetDeviceTaskGroupFinished. Start.");
			//	Come out as a fail regardless so that it will cancel any follow up tasks.
			_Result = TaskResult.Fail;
			_Error = (int) Err.ActionForcedByAuthentication;
			OnUpdate(TaskUpdateType.Finished);
		}

		public override void Start(ITask Source, CancellationToken Token)
		{
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"PasswordTask>Start. Start.");
			_Cancel = Token;

			if (_Cancel.IsCancellationRequested)
			{
				_Result = TaskResult.Fail;
				_Error = (int) Err.CanceledByUiUser;
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"PasswordTask>Start: cancelled.");
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			var ConfigSrc = DeviceEntity.GetDeviceEntity(_DeviceId).ConfigSrc;
			// Only a known configuration without a password key skips the check; when the device
			// has no config source, the password area is still read.
			if ((ConfigSrc != null) && (ConfigSrc.GetSettingMenuHooks().GetPasswordKey() == null))
			{
				Log.Logger.LogEvent(LogEventType.Information, 0,
					"PasswordTask>Start. No password support. Skip.");
				_Result = TaskResult.Success;
				OnUpdate(TaskUpdateType.Finished);
				return;
			}
			
			//	Read the portion of the config with the password
			//	information in it.
			_ReadTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.ReadReport, 
				new Mem(new DataSegment(184, 36, null)));
			// PasswordTaskGroupFinished is attached before the read starts, so no update from the
			// read is missed.
			_ReadTask.Update += PasswordTaskGroupFinished;
			Log.Logger.LogEvent(LogEventType.Information, 0,
				"PasswordTask>Start. Get password information from device.");
			// Set before the read starts, as the read may finish inside its Start.
			_Result = TaskResult.InProcess;
			_ReadTask.Start(null, _Cancel);
		}
	}

}
