using ZenteVel.FileAccess;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using System.IO;
using System.Threading;
using ZenteVel.ConfigMng;

namespace ZenteVel.Setting
{
	/// <summary>
	/// Reads a settings zip through IFileIO and reports the outcome as an integer task code, where
	/// -1 means success.
	/// </summary>
	public class ReadSettingsTask : TaskBase, ITaskSource, ITaskData
	{
		private IFileIO _FileInfo = null;

		private Settings _Setting = null;

		public ReadSettingsTask(IFileIO FileInfo)
		{
			_FileInfo = FileInfo;
		}

		//================================================================================
		private int DoRead()
		{
			var X = _FileInfo.OpenSync();
			if (X != null)
			{
				SettingsFactory Fact = new SettingsFactory();

				switch (Fact.CreateSettingsFromZipStream(X))
				{
					case SettingsFactory.CreateSetingsFromZipStreamError.Success:
						_Setting = Fact.Settings;
						return -1;

					case SettingsFactory.CreateSetingsFromZipStreamError.ZipCorrupt:
						return 1000;

					case SettingsFactory.CreateSetingsFromZipStreamError.SettingsMissing:
						return 1001;

					case SettingsFactory.CreateSetingsFromZipStreamError.ProcessingError:
						return 1010;

					default:
						return 100;
				}
			}
			// This is reached only when OpenSync returned null, so the file error is taken from
			// LastError.
			return SettingsTaskHelper.ConvertFileIoError(_FileInfo.LastError);
		}

		//================================================================================
		public override void Start(ITask Source, CancellationToken Token)
		{
			Log.Logger.LogEvent(LogEventType.Warning, 0, "Settings>Task>Start. Entered");

			// The code is reset first so a cancelled or failed run never reports the code of an
			// earlier run.
			_Error = -1;

			if (Token.IsCancellationRequested)
			{
				_Result = TaskResult.Error;
				_Error = 10;
				Log.Logger.LogEvent(LogEventType.Warning, 0, "Settings>Task>Start. Cancelled");
			}
			else
			{
				_Error = DoRead();

				if (_Error == -1)
				{
					_Result = TaskResult.Finished;
					Log.Logger.LogEvent(LogEventType.Warning, 0, "Settings>Task>Start. Success");
				}
				else
				{
					_Result = TaskResult.Error;
					Log.Logger.LogEvent(LogEventType.Warning, 0, "Settings>Task>Start. Error: {0}.", _Error);
				}
			}

			// Listeners are told the task finished in every case, including errors and
			// cancellation.
			OnUpdate(TaskUpdateType.Finished);
		}

		/// <summary>
		/// Returns null until a read has succeeded.
		/// </summary>
		public ConfigXmlInfo GetConfigInfo()
		{
			if (_Setting == null)
			{
				return null;
			}

			return _Setting.GetConfigInfo;
		}

		public bool IsDsAvailable()
		{
			return false;
		}

		public Mem GetOutputDs()
		{
			return null;
		}

		public bool IsSettingsAvailable()
		{
			if (_Setting == null) return false;
			return true;
		}

		public Settings GetSettings()
		{
			return _Setting;
		}
	}
}
