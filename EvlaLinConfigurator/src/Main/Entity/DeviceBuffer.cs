/*
 * Keeps one buffer per device with the controller memory from its last settings read and the
 * memory-map and configuration keys that describe it, and serves that data to views as a task.
 * Init hooks the static handler to DeviceEntity messages, and only that handler creates, replaces
 * or fills buffers in the shared static list. A view gets an instance from CreateTaskForView that
 * holds just the device id, and Start copies the matching buffer's data into it. After BackFromDfu
 * marks a buffer, the next Start also reads the controller again and finishes only when that read
 * finishes. Settings are then built from the copied memory by GetSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.Devices;
using ZenteVel.Logging;
using static ZenteVel.Logging.Log;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using ZenteVel.Versioning;

using EvlaLinConfigurator.UiCore.ConfigMng;


namespace EvlaLinConfigurator.Main.Entity
{
	#region DeviceEntity

	/// <summary>
	/// Description of DeviceBuffer.
	/// </summary>
	class DeviceBuffer : TaskBase, ITaskData, ITaskSource
	{
		#region Fields

		private DeviceIdent _DeviceId;
		private Mem _DsData;
		private string _MemMapKey;
		private FwVersion[] _MemMapVersions;
		private string _ConfigKey;
		private string _ConfigVersion;
		private bool _BackFromDfu;

		#endregion

		#region Construction

		/// <summary>
		/// Shared by all instances and changed only by the message handler; FindBuffer searches it.
		/// </summary>
		private static List<DeviceBuffer> _BufferList = new List<DeviceBuffer>();

		/// <summary>
		/// Until this runs, no buffers are created, so every Start fails with
		/// DEVICEBUFFER_NO_BUFFER_EXISTS.
		/// </summary>
		internal static void Init()
		{
			DeviceEntity.MessageRecieved += DeviceEntity_MessageRecieved;
        }

		/// <summary>
		/// Type is ignored; the new instance has only the device id, and its other fields stay null
		/// until Start copies them from the buffer.
		/// </summary>
		internal static ITask CreateTaskForView(DeviceIdent DeviceId, ITaskType Type)
        {
			return new DeviceBuffer(DeviceId);
		}

		#endregion

		#region Device Entity Message Handler

		/// <summary>
		/// True only when a buffer exists and a settings read has stored memory in it; a buffer
		/// made by any other message holds no data yet.
		/// </summary>
		internal static bool HasConfig(DeviceIdent DeviceId)
        {
			DeviceBuffer DeviceBuff = FindBuffer(DeviceId);
			if (DeviceBuff == null) { return false; }

			if (DeviceBuff._DsData != null) { return true; }
			return false;
		}

		internal static Mem GetRawData(DeviceIdent DeviceId)
        {
			DeviceBuffer DeviceBuff = FindBuffer(DeviceId);
			if (DeviceBuff == null) { return null; }

			return DeviceBuff._DsData;
		}

		/// <summary>
		/// The controller is back from DFU mode: what it holds may no longer be the buffered image.
		/// </summary>
		internal static void BackFromDfu(DeviceIdent DeviceId)
		{
			DeviceBuffer DeviceBuff = FindBuffer(DeviceId);
			if (DeviceBuff != null) { DeviceBuff._BackFromDfu = true; }
		}

		/// <summary>
		/// Every message with config info makes sure a buffer for its device exists and matches
		/// that config's memory-map versions, then stores the memory if the message was a settings
		/// read.
		/// </summary>
		private static void DeviceEntity_MessageRecieved(object Sender, EventArgs e)
		{
			if (Sender == null) throw new ArgumentNullException("Sender");

			DeviceEntity.Task DeTask = Sender as DeviceEntity.Task;
			if (DeTask == null) throw new ArgumentException("Sender is not of type DeviceEntity.Task.", "Sender");

			if (DeTask.GetConfigInfo() == null) { return; }

			DeviceBuffer Deb;
			if (DeTask.Device != null)
			{
				Deb = FindBuffer(DeTask.Device.DeviceIdent);
			}
			else { throw new InvalidOperationException("DeTask.Device cannot be null."); }

			if ((Deb != null) && (Deb.GetConfigInfo() == null)) { throw new InvalidOperationException("db.GetConfigInfo() cannot be null"); }

			// An existing buffer is kept only if it supports the incoming memory-map versions;
			// otherwise a new one replaces it, dropping any stored memory and DFU flag.
			if ((Deb == null) || (!Deb.GetConfigInfo().SupportsMemMapVersion(DeTask.GetConfigInfo().MemMapVersions)))
			{
				// Removing first keeps one buffer per device, since FindBuffer returns the first
				// match.
				if (Deb != null) { _BufferList.Remove(Deb); }

				Deb = new DeviceBuffer(DeTask.Device.DeviceIdent);
				Logger.LogEvent(LogEventType.Information, 0, "DeviceBuffer>DeviceEntity_MessageRecieved. Creating buffer for " + DeTask.Device.DeviceIdent);

				Deb._MemMapKey = DeTask.GetConfigInfo().MemoryMap;
				Deb._MemMapVersions = DeTask.GetConfigInfo().MemMapVersions.ToArray();
				Deb._ConfigKey = DeTask.GetConfigInfo().Key;
                Deb._ConfigVersion = DeTask.GetConfigInfo().Version.ToString();

                _BufferList.Add(Deb);
			}

			// Device memory is only stored from settings reads; other messages just make sure
			// the buffer exists.
			if (DeTask.TaskType == ITaskType.ReadEeprom)
			{
				// A fresh read clears the DFU mark, so later Starts use this data without reading
				// again.
				Deb._DsData = DeTask.GetOutputDs();
				Deb._BackFromDfu = false;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Linear search that returns the first buffer whose id matches, or null if there is none.
		/// </summary>
		private static DeviceBuffer FindBuffer(DeviceIdent DeviceId)
		{
			foreach (DeviceBuffer it in _BufferList)
			{
				if (DeviceId.IsMatch(it._DeviceId)) { return it; }
			}

			return null;
		}

		#endregion

		private DeviceBuffer(DeviceIdent DeviceId)
		{
			_DeviceId = DeviceId;
		}

		#region TaskInfo

		#region StandardTask Methods

		/// <summary>
		/// Finishes with Fail on cancel or when no buffer exists, otherwise with Success after
		/// copying, unless a read after DFU is pending.
		/// </summary>
		public override void Start(ITask Source, CancellationToken Token)
		{
			Logger.LogEvent(LogEventType.Information, 0, "DeviceBuffer>Start. Entered Method.");

			if (Token.IsCancellationRequested == true)
			{
				_Result = TaskResult.Fail;
				_Error = TaskError.USER_CANCELED; 

				Logger.LogEvent(LogEventType.Information, 0, "DeviceBuffer>Start. User Canceled.");

				OnUpdate(TaskUpdateType.Finished);
				return;
			}

			Logger.LogEvent(LogEventType.Information, 0, "DeviceBuffer>Start. Executing task.");

			DeviceBuffer Deb = FindBuffer(_DeviceId);
			if (Deb == null)
			{
				_Result = TaskResult.Fail;
				_Error = TaskError.DEVICEBUFFER_NO_BUFFER_EXISTS; 

				Logger.LogEvent(LogEventType.Information, 0, "DeviceBuffer>Start. Error: {0}.", _Error);
				OnUpdate(TaskUpdateType.Finished);
				return;
            }

			// Copy data to this instance.
			_MemMapKey = Deb._MemMapKey;
			_MemMapVersions = Deb._MemMapVersions;
			_ConfigKey = Deb._ConfigKey;
			_ConfigVersion = Deb._ConfigVersion;
			_DsData = Deb._DsData;

			// This copy keeps the settings read before the update; the controller is read again,
			// so that a store compares them with what it holds now.
			if (Deb._BackFromDfu)
			{
				// The read reports through ReadAfterDfuFinished; this method returns without
				// raising Finished so that only the read's end finishes the task.
				ITask Read = DeviceEntity.CreateReadTask(_DeviceId);
				Read.Update += ReadAfterDfuFinished;
				Read.Start(null, Token);
				return;
			}

			_Result = TaskResult.Success;

			Logger.LogEvent(LogEventType.Information, 0, "DeviceBuffer>Start. Success.");
			OnUpdate(TaskUpdateType.Finished);
		}

		/// <summary>
		/// Ignores progress updates and passes the read task's result and error on as this task's
		/// own.
		/// </summary>
		private void ReadAfterDfuFinished(object Sender, TaskUpdateEventArgs e)
		{
			if (e.Reason != TaskUpdateType.Finished) { return; }

			_Result = ((ITask)Sender).TaskStatus();
			_Error = ((ITask)Sender).GetError;
			OnUpdate(TaskUpdateType.Finished);
		}

		#endregion

		#region ITaskData Methods

		/// <summary>
		/// Raw memory is not offered through the task interface; callers get it as settings or
		/// through GetRawData.
		/// </summary>
		public bool IsDsAvailable() { return false; }
		public Mem GetOutputDs() { return null; }

		public bool IsSettingsAvailable() { return true; }
		/// <summary>
		/// Returns null when no UI host exists for the config key; otherwise the host is loaded
		/// with the copied memory before it is asked for settings.
		/// </summary>
		public Settings GetSettings()
		{
			ConfigUiHost Host = ConfigUiHostFactory.Create(_ConfigKey);
			if (Host == null) { return null; }

			Host.Update(_DsData);

			return Host.GetSettings();
		}

		/// <summary>
		/// Builds a new object on each call from the stored fields, so changing it does not change
		/// this buffer.
		/// </summary>
		public ConfigXmlInfo GetConfigInfo()
        {
			return new ConfigXmlInfo { MemoryMap = _MemMapKey, MemMapVersions = new List<FwVersion>(_MemMapVersions), Key = _ConfigKey, Version = new FwVersion(_ConfigVersion) };
        }

		#endregion

		#endregion
	}

	#endregion
}
