/*
 * Passes the previous task's settings on unchanged when their configuration key resolves to both a
 * config source and a UI host. Otherwise it asks the user to pick a supported configuration and
 * converts the settings through that configuration's UI host. Source must implement both ITaskData
 * and ITaskSource, and every path ends with one Finished update. Later tasks read the result
 * through the ITaskData and ITaskSource members, which offer settings but never a memory image.
 */
using System.Threading;
using EvlaLinConfigurator.GUI.ViewModels.StartMenu.Open_Menu;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Tasks;

namespace EvlaLinConfigurator.Main.Tasks
{
	//	This task will prompt for a config if the update did not perform
	public class InvalidConfigPromptTask : TaskBase, ITaskData, ITaskSource
	{
		/// <summary>
		/// Stays null until a pass-through or conversion succeeds, so IsSettingsAvailable is false
		/// after any failure and GetConfigInfo needs a successful run first.
		/// </summary>
		private Settings _Settings;

		public override void Start(ITask Source, CancellationToken Token)
		{
			var logger = Log.Logger;
			logger.LogEvent(LogEventType.Information, 0, "InvalidConfigPromptTask>Start: Entered.");

			if (Token.IsCancellationRequested) {
				logger.LogEvent(LogEventType.Information, 0, "InvalidConfigPromptTask>Canceled.");
				_Result = TaskResult.Fail;
				_Error = (int)Err.CanceledByUiUser;
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			var prev = Source as ITaskData;
			var prevTaskSource = Source as ITaskSource;
			// Both interfaces are needed: ITaskData gives the settings, and ITaskSource gives the
			// configuration key checked below.
			if (prev == null || prevTaskSource == null) {
				_Result = TaskResult.Fail;
				_Error = (int)Err.InvalidArgs;
				logger.LogEvent(LogEventType.Error, 0, "InvalidConfigPromptTask>Start: Error: {0}.", _Error);
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			//	If the ConfigSource is valid, then just pass through the settings.
			if (ConfigSource.GetConfig(prevTaskSource.GetConfigInfo().Key) != null && ConfigUiHostFactory.Create(prevTaskSource.GetConfigInfo().Key) != null) {
				_Settings = prev.GetSettings();
				_Result = TaskResult.Success;
				logger.LogEvent(LogEventType.Information, 0, "InvalidConfigPromptTask>Start: Passthrough.");
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			var changeConfigDialog = new ConvertUnsupportedSettingsFile();
			// Returns the chosen configuration key, or null when the user cancels; only the first
			// memory map version is passed to the dialog.
			string ConfigKey = changeConfigDialog.Open(prev.GetSettings().GetInfo.DeviceKeys, prev.GetSettings().GetInfo.MemoryMap, prev.GetSettings().GetInfo.MemMapVersions[0]);

			if(ConfigKey == null) {
				_Result = TaskResult.Fail;
				_Error = (int)Err.CanceledByUiUser;
				logger.LogEvent(LogEventType.Information, 0, "InvalidConfigPromptTask>Start: User clicked cancel in GUI.");
				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			var cfgUiHost = ConfigUiHostFactory.Create(ConfigKey);
			//	IMP: use Update and GetSettings to be sure that this works
			//	It should be done this way with some of the other UIs
			cfgUiHost.Update(prev.GetSettings());
			_Settings = cfgUiHost.GetSettings();

			logger.LogEvent(LogEventType.Information, 0, "InvalidConfigPromptTask>Start: Success.");
			_Result = TaskResult.Success;
			OnUpdate(TaskUpdateType.Finished);
		}
		
		public bool IsDsAvailable()
		{
			// This task never produces a data segment, so consumers must use GetSettings instead.
			return false;
		}

		public Mem GetOutputDs()
		{
			return null;
		}

		public bool IsSettingsAvailable()
		{
			if(_Settings == null)
				return false;
			return true;
		}

		public Settings GetSettings()
		{
			return _Settings;
		}

		public ConfigXmlInfo GetConfigInfo()
		{
			return _Settings.GetConfigInfo;
		}
		
	}
}
