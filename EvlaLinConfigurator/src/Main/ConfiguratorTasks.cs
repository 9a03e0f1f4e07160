using System.Collections.Generic;
using ZenteVel.Culture;
using ZenteVel.DFU;
using ZenteVel.Dfu;
using ZenteVel.Devices;
using ZenteVel.FileAccess;
using ZenteVel.GUI.SyncContext;
using ZenteVel.IntelHex;
using ZenteVel.Logging;
using ZenteVel.Main.Tasks;
using ZenteVel.Memory;
using ZenteVel.Package;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using ZenteVel.Versioning;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.Library;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Library.SettingsFile;
using EvlaLinConfigurator.Main.EventLog;
using EvlaLinConfigurator.Main.Programmer;
using EvlaLinConfigurator.Main.Tasks;
using EvlaLinConfigurator.Main.Tasks.InfoDfu;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZalnoRix.Main;
using ZenteVel.ConfigMng;
using ZenteVel.Logging;
using EvlaLinConfigurator.Main.Entity;

namespace EvlaLinConfigurator.Main
{
	/// <summary>
	/// Static helpers that build TaskGroups of ordered steps for controller operations. Each public
	/// method either starts its group itself or returns it unstarted, so the caller must call Start
	/// on any group it gets back.
	/// </summary>
	public class ConfiguratorTasks
	{
		/// <summary>
		///     If option enabled, adds a Reset Device Task.
		/// </summary>
		private static void AddTaskToResetDevice(TaskGroup Group, DeviceIdent DeviceId)
		//-----------------------------------------------------------------------------
		{
			// The option is read when the group is built, not when the step runs. Changing it
			// afterwards does not add or remove the reset from a group that already exists.
			if ( OptionsMenu.Create().ResetAfterStore )
			{
				Group.AddTask(new ResetDeviceTask(DeviceId), "Resetting controller...");
			}
		}
		//=============================================================================


		/// <summary>
		///     Adds tasks to create a config from the device, get config information and settings, append it to the decice config,
		///     and store it.
		///     These tasks are aligned with the task list produced by AddTasksToWriteSettings(TaskGroup Group, DeviceIdent
		///     DeviceId, Settings Set).
		/// </summary>
		private static void AddTasksToWriteSettings(TaskGroup Group, DeviceIdent DeviceId, ConfigUiHost Host,
			string SettingKey = null)
		//-----------------------------------------------------------------------------
		{
			// The read has to come first. The steps after it act on the config that this read
			// loads from the device, so moving it later would write settings with no device config
			// behind them.
			Group.AddTask(DeviceEntity.CreateReadTask(DeviceId, Host.ConfigInfo), "Reading settings...");
			// This collects the values currently held by the host. A null SettingKey is passed on
			// to the store step unchanged.
			Group.AddTask(ConfigUiHost.CreateWriteTask(Host), "Getting settings to store...");
			// The null argument means no explicit memory layout is given, so only the settings key
			// is used to narrow what gets stored.
			Group.AddTask(DeviceEntity.CreateTask(DeviceId, ITaskType.Write, null, SettingKey), "Storing settings...");
			// The reset goes last so the controller restarts only after the store has finished.
			AddTaskToResetDevice(Group, DeviceId);
		}
		//=============================================================================


		/// <summary>
		///     Adds tasks to create a config from the device, get the config information and settings, append
		///     the settings to the appropriate config keys, and store it.
		///     These tasks are aligned with the task list produced by AddTasksToWriteSettings(TaskGroup Group, DeviceIdent
		///     DeviceId, ConfigUiHost Host, string SettingKey).
		/// </summary>
		private static void AddTasksToWriteSettings(TaskGroup Group, DeviceIdent DeviceId, Settings Set)
		//-----------------------------------------------------------------------------
		{
			// The config info comes from the settings object, not from a UI host, so this overload
			// can store several settings sets with no tab open.
			Group.AddTask(DeviceEntity.CreateReadTask(DeviceId, Set.GetConfigInfo), "Reading settings...");
			// Each call adds its own read and store pair, so a list of settings is written one set
			// after another.
			Group.AddTask(DeviceEntity.CreateWriteTask(DeviceId, Set), "Storing settings...");
			AddTaskToResetDevice(Group, DeviceId);
		}
		//=============================================================================


		/// <summary>
		///     If option enabled, adds tasks to set the device date/time.
		/// </summary>
		private static void AddTasksToWriteDateTime(TaskGroup Group, DeviceIdent DeviceId)
		//-----------------------------------------------------------------------------
		{
			// This step runs before the settings writes wherever it is used, so the clock is set
			// even when a later store fails.
			if ( OptionsMenu.Create().StoreDateTime )
			{
				Group.AddTask(new StoreDateTime(DeviceId), "Setting controller date and time...");
			}
		}
		//=============================================================================


		/// <summary>
		///     Adds tasks to program firmware.
		/// </summary>
		private static void AddTaskToProgramFirmware(TaskGroup Group, DeviceIdent BeforeDeviceId, FwVersion BeforeVersion,
			DeviceIdent AfterDeviceId, DfuFile DfuImage)
		//-----------------------------------------------------------------------------
		{
			// The bootloader step receives both the before and the after identity and version.
			// This is what lets it handle firmware that changes the device identity.
			Group.AddTask(new LoadBootloaderTask(BeforeDeviceId, BeforeVersion, AfterDeviceId, DfuImage.Version,
					ConfigManifestMng.Get().FirmwareManager, DeviceEntity.Factory),
				"Programming Bootloader.");
			// The image is written only after the bootloader step, and the leave step then exits
			// program mode on the after identity.
			Group.AddTask(new Dfu(DfuImage, DeviceEntity.Factory), "Programming device.");
			Group.AddTask(new LeaveDfuModeTask(AfterDeviceId), "Exiting program mode.");
		}
		//=============================================================================


		/// <summary>
		///     Adds tasks to prompt the user to prepare the device for dfu programming.
		/// </summary>
		private static void AddTaskToEnterDfuMode(TaskGroup Group, DeviceIdent DeviceId, IRebootDfuGui RebootHmi)
		//-----------------------------------------------------------------------------
		{
			// The user is prompted through RebootHmi to put the device into program mode. Every
			// programming sequence adds this step before programming.
			Group.AddTask(new PlaceDeviceInDfuModeTask(DeviceId, RebootHmi), "Entering DFU mode.");
		}
		//=============================================================================


		/// <summary>
		///     Creates a process group task of the device's factory defaults and stores it to the device.
		/// </summary>
		public static void LoadFactoryDefaults(ConfigXmlInfo ConfigInfo, DeviceIdent DeviceId)
		//-----------------------------------------------------------------------------
		{
			// Passing a null device list means this group has no devices attached to it. The same
			// is true of every other group created with null.
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>LoadFactoryDefaults. Entered. -----");

			TaskGroup Group = new TaskGroup(null) {Name = "Store Factory Defaults"};

			Group.AddTask(DeviceEntity.CreateReadTask(DeviceId, ConfigInfo), "Reading settings.");
			// The default values are built from the config key of the read config, so the read on
			// the line above must stay before this step.
			Group.AddTask(ConfigUiHost.CreateDefaultTask(ConfigInfo.Key), "Getting default settings.");
			// No memory layout and no key are given here, so the step stores whatever the default
			// step produced.
			Group.AddTask(DeviceEntity.CreateTask(DeviceId, ITaskType.Write), "Storing factory defaults.");
			AddTaskToResetDevice(Group, DeviceId);

			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Creates a process group task to open a local settings file and display it.
		/// </summary>
		public static void ImportSettingsFromFileIntoEntityView(string FilePath, EntityView View)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ImportSettingsFromFileIntoEntityView. Entered. -----");

			TaskGroup Group = new TaskGroup(null) {Name = "Importing settings file."};
			FileIO File = new FileIO(FilePath);
			// The file is only read here and is not opened yet. Reading happens when the group
			// runs.
			Group.AddTask(new ReadSettingsTask(File), "Processing settings file.");
			Group.AddTask(EntityView.CreateTask(View, false, false), "Displaying.");
			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Creates a task group to read the settings from a single device.
		/// </summary>
		public static void ReadSettings(ConfigXmlInfo ConfigInfo, DeviceIdent DeviceId)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadSettings (Single). Entered. -----");
			// Each device gets its own group, so a failure on one device does not stop the reads
			// on the others.
			TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Read Settings"};
			Group.AddTask(DeviceEntity.CreateReadTask(DeviceId, ConfigInfo), "Getting settings.");
			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Creates a task group to read settings from devices in a list of devices.
		/// </summary>
		public static void ReadSettings(ConfigXmlInfo ConfigInfo, List<DeviceIdent> DeviceIdList)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadSettings (Multiple). Entered. -----");
			// Every device is started as a separate group. The groups can therefore run at the
			// same time, and an empty list starts nothing.
			foreach ( DeviceIdent DeviceId in DeviceIdList )
			{
				ReadSettings(ConfigInfo, DeviceId);
			}
		}
		//=============================================================================


		/// <summary>
		///     Creates a process to get settings from there linked tab and save it to a file.
		/// </summary>
		public static void SaveSettingsToFile(EntityView SettingsTab, FileIO File)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>SaveSettingsToFile. Entered. -----");

			TaskGroup Group = new TaskGroup(null) {Name = "Saving Settings."};

			// The values are collected from the tab before saving, so edits that have not been
			// applied are included in the file.
			Group.AddTask(ConfigUiHost.CreateWriteTask(SettingsTab.Host), "Getting settings to save.");
			Group.AddTask(new SaveSettingsTask(SettingsTab.Host, File, new SettingsPackageIo()), "Saving settings to file.");

			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Createas process group task to authenticate, read the device settings, merge them with new settings for the given
		///     key, store the settings, then read it back and display it.
		/// </summary>
		public static void StoreSettings(ConfigUiHost Host, List<DeviceIdent> DeviceIdList, string Key = null)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>StoreSettings (Multiple). Entered. -----");
			// One authenticator is shared by every device in the list, so a password entered once
			// can serve all the groups started below.
			PasswordAuthenticator Authentication = new PasswordAuthenticator();
			foreach ( DeviceIdent DeviceId in DeviceIdList )
			{
				// The private overload returns its group unstarted, so Start has to be called
				// here.
				StoreSettings(Host, DeviceId, Key, Authentication).Start();
			}
		}
		//=============================================================================


		/// <summary>
		///     Createas process group task to authenticate, read the device settings, merge them with new settings for the given
		///     key, store the settings, then read it back and display it.
		/// </summary>
		public static TaskGroup StoreSettings(ConfigUiHost Host, DeviceIdent DeviceId, string Key = null)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>StoreSettings (Single 1). Entered. -----");
			// A new authenticator is made for this single device, so no password state is shared
			// with other calls. The returned group is not started.
			return StoreSettings(Host, DeviceId, Key, new PasswordAuthenticator());
		}
		//=============================================================================


		private static TaskGroup StoreSettings(ConfigUiHost Host, DeviceIdent DeviceId, string Key, PasswordAuthenticator Authentication)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>StoreSettings (Single 2). Entered. -----");

			TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Store Settings"};
			// The password check comes first so that nothing is written to the device until it
			// passes.
			Group.AddTask(new PasswordTask(DeviceId, Authentication), "Checking password");
			// When the option is on, the clock is set before the settings are stored.
			AddTasksToWriteDateTime(Group, DeviceId);
			AddTasksToWriteSettings(Group, DeviceId, Host, Key);

			return Group;
		}
		//=============================================================================


		/// <summary>
		///     Creates process to convert settings tab from device key to another and open the new tab.
		/// </summary>
		public static void ConvertSettingsView(EntityView SettingsTab, string ConfigKeyToConvert)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ConvertSettingsView. Entered. -----");
			TaskGroup Group = new TaskGroup(null) {Name = "Converting Settings"};
			// The current tab values are collected first, because the convert step works on them.
			Group.AddTask(ConfigUiHost.CreateWriteTask(SettingsTab.Host), "Processing...");
			// The true flags on the display step below open the converted result as a new tab
			// instead of only refreshing the existing one.
			Group.AddTask(ConfigUiHost.CreateTask(ConfigKeyToConvert), "Converting...");
			Group.AddTask(EntityView.CreateTask(SettingsTab, true, true), "Displaying...");
			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Createas process group task to authenticate, read the device settings, and update the linked tab.
		/// </summary>
		public static void ReadSettingsAndUpdateView(EntityView SettingsTab, DeviceIdent DeviceId)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadSettingsAndUpdateView. Entered. -----");

			TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Read Settings"};

			// The group closes itself after a successful run only when the user has chosen that
			// option.
			if ( OptionsMenu.Create().CloseProgressOnSuccessRead )
			{
				Group.AutoClose = true;
			}

			Group.AddTask(new PasswordTask(DeviceId, new PasswordAuthenticator()), "Checking password");
			Group.AddTask(DeviceEntity.CreateReadTask(DeviceId, SettingsTab.Host.ConfigInfo), "Reading settings...");
			Group.AddTask(EntityView.CreateTask(SettingsTab, false, true), "Displaying settings...");
			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Createas process group task to authenticate, read the device settings.
		/// </summary>
		public static void ReadSettingsAndView(ConfigXmlInfo ConfigInfo, DeviceIdent DeviceId, PasswordAuthenticator Authentication,
			bool AutoClose = false)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadSettingsAndView (Single). Entered. -----");

			// The caller supplies the authenticator, which lets several calls share one password
			// check.
			TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Read Settings", AutoClose = AutoClose};
			Group.AddTask(new PasswordTask(DeviceId, Authentication), "Checking password");
			Group.AddTask(DeviceEntity.CreateReadTask(DeviceId, ConfigInfo), "Reading settings...");
			Group.AddTask(EntityView.CreateTaskForDevice(DeviceId.DeviceId), "Displaying settings...");
			Group.Start();
		}
		//=============================================================================

		
		/// <summary>
		///     Createas process group task to authenticate, read the device settings.
		/// </summary>
		public static void ReadSettingsAndView(ConfigXmlInfo ConfigInfo, List<DeviceIdent> DeviceIdList, bool AutoClose = false)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadSettingsAndView (Multiple). Entered. -----");

			foreach ( DeviceIdent DeviceId in DeviceIdList )
			{
				// Each device gets a new authenticator here, so every device can ask for its
				// password separately.
				ReadSettingsAndView(ConfigInfo, DeviceId, new PasswordAuthenticator(), AutoClose);
			}
		}
		//=============================================================================


		/// <summary>
		///     Creates a process group task to create a settings tab with default setting.
		/// </summary>
		public static void NewSettingsAndView(string ConfigKey)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>NewSettingsAndView (Unlinked). Entered. -----");
			// This tab is not linked to any device and shows only the default values for the key.
			TaskGroup Group = new TaskGroup(null) {Name = "Opening Default Settings", AutoClose = true};
			Group.AddTask(ConfigUiHost.CreateDefaultTask(ConfigKey), "Getting Default Settings.");
			Group.AddTask(EntityView.CreateTask(), "Displaying Settings.");
			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Creates a process group task to create a settings tab.
		/// </summary>
		public static void NewSettingsAndView(string ConfigKey, int DeviceId)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>NewSettingsAndView (Linked). Entered. -----");
			TaskGroup Group = new TaskGroup(null) {Name = "Opening Default Settings", AutoClose = true};
			// The linked tab is built from the config key and shown for the given device number.
			Group.AddTask(ConfigUiHost.CreateTask(ConfigKey), "Creating Settings.");
			Group.AddTask(EntityView.CreateTaskForDevice(DeviceId), "Displaying Settings.");
			Group.Start();
		}
		//=============================================================================


		/// <summary>
		///     Creates process group task to authenticate, read the device settings, and save it to a settings file.
		/// </summary>
		public static void ReadSettingsAndSaveToFile(ConfigXmlInfo ConfigInfo, List<DeviceIdent> DeviceIdList)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadSettingsAndSaveToFile. Entered. -----");
			// The authenticator is shared by all the devices. The counter i picks the matching
			// target file for each device in the order of the list.
			PasswordAuthenticator Authentication = new PasswordAuthenticator();
			int i = 0;
			foreach ( DeviceIdent DeviceId in DeviceIdList )
			{
				TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Read and Save Settings"};
				Group.AddTask(new PasswordTask(DeviceId, Authentication), "Checking password");
				Group.AddTask(DeviceEntity.CreateReadTask(DeviceId, ConfigInfo), "Getting settings.");
				// The file is chosen by position, so the picker has to hold at least as many
				// entries as there are devices in DeviceIdList.
				FileIO File = FileSavePickerView.GetFileIO(i);
				Group.AddTask(new SaveSettingsTask(File, new SettingsPackageIo()), "Saving settings to file.");
				Group.Start();
				i++;
			}
		}
		//=============================================================================


		/// <summary>
		///     Creates process group task to authenticate, read the device EEPROM memory, and save it to a hex file.
		/// </summary>
		public static void ReadAllEepromAndConvertToHex(List<DeviceIdent> DeviceIdList)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadAllEepromAndConvertToHex. Entered. -----");
			PasswordAuthenticator Authentication = new PasswordAuthenticator();
			int i = 0;
			foreach ( DeviceIdent DeviceId in DeviceIdList )
			{
				TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Create memory dump file."};
				Group.AddTask(new PasswordTask(DeviceId, Authentication), "Checking password");

				Mem Mem = new Mem();

				// Every device is read from EEPROM bank 0, starting at offset 0 for a length of
				// 0x2000, which is 8192 bytes.
				Mem.Add(new DataSegment(0L, 0x2000), EMemType.Mem, 0);

				// Only these two device keys also have a second EEPROM bank, bank 1, of 0x1000
				// bytes (4096). Their dump is therefore 12288 bytes in total.
				if (DeviceId.Key == "ca.pririlio.tgpro" || DeviceId.Key == "ca.pririlio.te600a")
				{
					Mem.Add(new DataSegment(0L, 0x1000), EMemType.Mem, 1);
				}

				// The layout built above limits the read to exactly those segments.
				Group.AddTask(DeviceEntity.CreateTask(DeviceId, ITaskType.Read, Mem), "Reading memory.");

				FileIO File = FileSavePickerView.GetFileIO(i);
				Group.AddTask(new CreateDumpFileTask(File, new SettingsPackageIo()), "Creating dump file.");
				Group.Start();
				i++;
			}
		}
		//=============================================================================


		/// <summary>
		///     Creates process group task to authenticate, read a hex file, and store it.
		/// </summary>
		public static void ReadHexFileAndStore(List<DeviceIdent> DeviceIdList, FileIO FileInfo)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadHexFileAndStore. Entered. -----");
			PasswordAuthenticator Authentication = new PasswordAuthenticator();
			foreach ( DeviceIdent DeviceId in DeviceIdList )
			{
				TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Overwritting memory on controller."};
				Group.AddTask(new PasswordTask(DeviceId, Authentication), "Checking password");
				// The same dump file is applied to every device in the list. It is processed again
				// for each group.
				Group.AddTask(new ReadDumpFileTask(FileInfo, new SettingsPackageIo()), "Processiing dump file.");
				// The dump is written as raw EEPROM through the EepromWrite task, not as settings.
				Group.AddTask(DeviceEntity.CreateTask(DeviceId, ITaskType.EepromWrite), "Writing controller memory.");
				Group.Start();
			}
		}
		//=============================================================================


		/// <summary>
		///     Creates tasks to authenticate, read the device event log memory, process it, and present it in a
		///     settings tab.
		/// </summary>
		public static void ReadEventLog(List<DeviceIdent> DeviceIdList)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ReadEventLog. Entered. -----");
			foreach ( DeviceIdent DeviceId in DeviceIdList )
			{
				TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceId}) {Name = "Read and Display Event Log", AutoClose = true};

				// The culture source is looked up from the device's memory map key and its config
				// key, so event text is shown in the current culture type.
				string MemMapKey = DeviceEntity.GetMemMapKey(DeviceId.DeviceId);
				ConfigSource Cs = ConfigSource.GetConfig(DeviceEntity.GetConfigKey(DeviceId.DeviceId));
				ICultureSource Cult = CultureMng.Get().Factory().GetCulture(MemMapKey, Cs.GetCultureSrc(CultureMng.Get().Factory().CultureType));

				EventLogHandler Elh = EventLogHandler.Create(EventLogXml.Create(Cs, Cult));

				// The handler itself decides which memory the primary log read covers.
				Group.AddTask(DeviceEntity.CreateTask(DeviceId, ITaskType.PrimaryLogRead, Elh.GetInfoToReadForPrimaryLog),
					"Read Event Log");
				// The same handler is added as the processing step after the read, so it processes
				// the data the read step returned.
				Group.AddTask(Elh, "Processing event log.");
				Group.AddTask(EventLogView.ViewTask.Create(Elh, DeviceId), "Displaying event log.");
				Group.Start();
			}
		}
		//=============================================================================


		/// <summary>
		///     Creates process to authenticate, switch to dfu mode, program firmware, and, if the new device has a config,
		///     read the device settings, store them to the new device and optionally reset it.
		///     This is an odd combination because programming raw binary cannot convey settings.
		/// </summary>
		public static TaskGroup ProgramDfu(DeviceIdent BeforeProgId, FwVersion BeforeVersion, DeviceIdent AfterProgId,
			DfuFile DfuImage, bool HasConfig, bool UpgradeHasConfig, IRebootDfuGui RebootHmi)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ProgramDfu. Entered. -----");

			// The group is created with Reserve set to true, and it names only the device as it is
			// before programming.
			TaskGroup Group = new TaskGroup(new List<DeviceIdent> {BeforeProgId})
			{
				Reserve = true,
				Name = "Load Firmware"
			};

			Group.AddTask(new PasswordTask(BeforeProgId, new PasswordAuthenticator()), "Checking password");

			// The old settings are read before programming only when both the old and the new
			// firmware carry a config. A non-short-circuit & is used on these two bools, and the
			// result is the same as with &&.
			if ( HasConfig & UpgradeHasConfig )
			{
				Group.AddTask(DeviceEntity.CreateReadTask(BeforeProgId), "Reading Settings.");
			}

			AddTaskToEnterDfuMode(Group, BeforeProgId, RebootHmi);
			AddTaskToProgramFirmware(Group, BeforeProgId, BeforeVersion, AfterProgId, DfuImage);

			if ( UpgradeHasConfig )
			{
				// When the old firmware had no config, the settings come from the freshly
				// programmed device.
				if ( !HasConfig )
				{
					Group.AddTask(DeviceEntity.CreateReadTask(AfterProgId), "Reading Settings.");
				}
				else if ( !BeforeProgId.IsMatch(AfterProgId) )
				{
					Group.AddTask(DeviceEntity.CreateReadTask(AfterProgId), "Reading settings from new device.");
				}

				// If the old settings were read before programming, they are the ones restored.
				// Otherwise the new device's own values are stored back.
				DeviceIdent Id = HasConfig
					? BeforeProgId
					: AfterProgId;

				Group.AddTask(DeviceBuffer.CreateTaskForView(Id, ITaskType.Read), "Getting settings to store.");
				Group.AddTask(DeviceEntity.CreateTask(AfterProgId, ITaskType.Write), "Storing settings.");
				AddTaskToResetDevice(Group, AfterProgId);
			}

			return Group;
		}
		//=============================================================================


		/// <summary>
		///     Creates process to authenticate, switch to dfu mode, program firmware, then read the device settings, and store the
		///     settings to the device.
		/// </summary>
		public static TaskGroup ProgramAndWriteSettings(DeviceIdent DeviceIdBefore, FwVersion BeforeVersion,
			DeviceIdent DeviceIdAfter, DfuFile DfuImage, List<Settings> SetList, IRebootDfuGui RebootHmi)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfiguratorTasks>ProgramAndWriteSettings. Entered. -----");

			TaskGroup Group = new TaskGroup(new List<DeviceIdent> {DeviceIdBefore})
			{
				Reserve = true,
				Name = "Program Firmware and Store Settings"
			};

			Group.AddTask(new PasswordTask(DeviceIdBefore, new PasswordAuthenticator()), "Checking password");

			// A null image skips programming, so only the date and settings are written. In that
			// case the before and after identities are expected to refer to the same device.
			if ( DfuImage != null )
			{
				AddTaskToEnterDfuMode(Group, DeviceIdBefore, RebootHmi);
				AddTaskToProgramFirmware(Group, DeviceIdBefore, BeforeVersion, DeviceIdAfter, DfuImage);
			}

			AddTasksToWriteDateTime(Group, DeviceIdAfter);

			// The settings sets are written in list order, each with its own read, store and
			// optional reset.
			foreach ( Settings Set in SetList )
			{
				AddTasksToWriteSettings(Group, DeviceIdAfter, Set);
			}

			return Group;
		}
		//=============================================================================


		/// <summary>
		///     Creates process group task to wait for controllers to appear and then program controllers (if a firmware image
		///     is given) and store Setting List.
		/// </summary>
		public static TaskGroup AutoProgramAndWriteSettings(DeviceCollectionFilter Filter, string FirmwareDeviceKey,
			DfuFile DfuImage, List<Settings> SetList, IRebootDfuGui RebootHmi)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfigurationTasks>AutoProgramAndWriteSettings: Entered. -----");

			TaskGroup Group = new TaskGroup(null) {Name = "Program Firmware and Store Settings"};

			// This is a special task that works in tandem with the settings storing applied down the list. Use this to wait
			// for a device to appear, and then use the assigned variables it sets.
			WaitForDevicesToAppearTask Task = new WaitForDevicesToAppearTask(Filter, FirmwareDeviceKey, DfuImage == null);
			Group.AddTask(Task, "Waiting for controller.");

			Group.AddTask(new PasswordTask(Task.DeviceToUpgrade, new PasswordAuthenticator()), "Checking password");

			if ( DfuImage != null )
			{
				AddTaskToEnterDfuMode(Group, Task.DeviceToUpgrade, RebootHmi);
				AddTaskToProgramFirmware(Group, Task.DeviceToUpgrade, Task.DeviceToUgradeVersion, Task.DeviceAfterUpgrade, DfuImage);
			}

			AddTasksToWriteDateTime(Group, Task.DeviceAfterUpgrade);

			foreach ( Settings Set in SetList )
			{
				AddTasksToWriteSettings(Group, Task.DeviceAfterUpgrade, Set);
			}

			return Group;
		}
		//=============================================================================


		/// <summary>
		/// Creates process group task to open a local settings file and display it.
		/// </summary>
		/// <param name="FileName">Path to import file.</param>
		public static void OpenAndDisplay(string FileName)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfigurationTasks>OpenAndDisplay: Entered. -----");

			TaskGroup Group = new TaskGroup(null) { Name = "Open settings file.", AutoClose = true };

			// The settings file is not opened until the UI context exists, because it is displayed
			// in a tab.
			Group.AddTask(new WaitForUiContextInitTask(), "Waiting for GUI...");
			
			FileIO File = new FileIO(FileName);
			Group.AddTask(new ReadSettingsTask(File), "Opening settings file.");
			// This check runs between reading the file and displaying it, so an invalid config is
			// questioned before any tab opens.
			Group.AddTask(new InvalidConfigPromptTask(), "Checking settings file.");
			Group.AddTask(EntityView.CreateTask(FileName), "Displaying settings file.");
			Group.Start();
		}
		//=============================================================================


		/// <summary>
		/// Create new data viewer tab.
		/// </summary>
		/// <param name="deviceId">Device to view.</param>
		public static void CreateAndOpenDataLoggerView(DeviceIdent deviceId)
		//-----------------------------------------------------------------------------
		{
			Log.Logger.LogEvent(LogEventType.System, 0, "----- ConfigurationTasks>CreateAndOpenDataLoggerView: Entered. -----");

			TaskGroup Group = new TaskGroup(null) { Name = "Open data logger viewer.", AutoClose = true };
			// The viewer tab needs the UI context, so this wait comes before it.
			Group.AddTask(new WaitForUiContextInitTask(), "Waiting for GUI...");
			Group.AddTask(new AddAndShowDataLoggingViewTask(deviceId), "Opening data viewer...");
			Group.Start();
		}
		//=============================================================================
	}
}
