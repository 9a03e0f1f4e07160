/*
 * Runs as a task that opens a settings file, parses it through SettingsFactory and keeps the
 * resulting Settings for later queries. Start checks for cancellation and otherwise calls DoRead,
 * then records a result and an error code. It reports Finished through OnUpdate whether or not the
 * read succeeded. The getters mean something only after Start has run: until a successful read
 * they return null or false.
 */
using ZenteVel.FileAccess;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using System.IO;
using System.Threading;
using ZenteVel.ConfigMng;

namespace ZenteVel.Setting
{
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
			// A null stream means opening failed, so the file layer's LastError is turned into a
			// task error code instead of a parse error.
			var ZipStream = _FileInfo.OpenSync();
			if (ZipStream != null)
			{
				SettingsFactory Fact = new SettingsFactory();

				// Each factory outcome maps to its own task error, and only Success stores the
				// parsed settings.
				switch (Fact.CreateSettingsFromZipStream(ZipStream))
				{
					case SettingsFactory.CreateSetingsFromZipStreamError.Success:
						_Setting = Fact.Settings;
						return TaskError.NO_ERROR;

					case SettingsFactory.CreateSetingsFromZipStreamError.ZipCorrupt:
						return TaskError.SETTING_FILE_CORRUPT;

					case SettingsFactory.CreateSetingsFromZipStreamError.SettingsMissing:
						return TaskError.SETTING_NO_XML_FILE;

					case SettingsFactory.CreateSetingsFromZipStreamError.ProcessingError:
						return TaskError.SETTING_XML_INVALID;

					default:
						return TaskError.GENERAL_UNKNOWN;
				}
			}
			return SettingsTaskHelper.ConvertFileIoError(_FileInfo.LastError);
		}

		//================================================================================
		public override void Start(ITask Source, CancellationToken Token)
		{
			Log.Logger.LogEvent(LogEventType.Warning, 0, "Settings>Task>Start. Entered");

			_Error = TaskError.NO_ERROR;

			if (Token.IsCancellationRequested)
			{
				_Result = TaskResult.Error;
				_Error = TaskError.USER_CANCELED;
				Log.Logger.LogEvent(LogEventType.Warning, 0, "Settings>Task>Start. Cancelled");
			}
			else
			{
				_Error = DoRead();

				if (_Error == TaskError.NO_ERROR)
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

			OnUpdate(TaskUpdateType.Finished);
		}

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
			// This task never produces a data set, so this reports false and GetOutputDs returns
			// null.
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
