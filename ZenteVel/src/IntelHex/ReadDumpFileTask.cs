/*
 * Loads a package from a file, extracts its memory dump, and serves that dump to a following task
 * through ITaskData. IsDsAvailable returns true only after Start has read a dump. The settings
 * half of the interface always reports that nothing is available.
 */
using System.IO;
using System.Threading;
using ZenteVel.FileAccess;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Tasks;

namespace ZenteVel.IntelHex
{
    public class ReadDumpFileTask : TaskBase, ITaskData
    {
        private IFileIO _FileInfo;
        private IPackage _Package;
        private Mem _Data;

        public ReadDumpFileTask(IFileIO FileInfo, IPackage Package)
        {
            _FileInfo = FileInfo;
            _Package = Package;
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            if (Token.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.USER_CANCELED;
                Log.Logger.LogEvent(LogEventType.Warning, 0, "ReadDumpFileTask>Start. Cancelled.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Package loading sits outside the try block, so only an InvalidDataException from
            // extracting the dump becomes SETTING_FILE_CORRUPT; other failures propagate to the
            // caller.
            _Package.LoadPackage(_FileInfo.OpenSync());
            try
            {
                _Data = _Package.GetDataDump();
            }
            catch (InvalidDataException)
            {
                // A damaged dump gives no data, so that none of it is written.
                _Result = TaskResult.Error;
                _Error = TaskError.SETTING_FILE_CORRUPT;
                Log.Logger.LogEvent(LogEventType.Warning, 0, "ReadDumpFileTask>Start. Dump corrupt.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }
            _Result = TaskResult.Finished;

            Log.Logger.LogEvent(LogEventType.Warning, 0, "ReadDumpFileTask>Start. Success.");
            OnUpdate(TaskUpdateType.Finished);
        }

        // ITaskData Interface
        ///////////////////////////////////////////////////////////////////////

        public bool IsDsAvailable()
        {
            // Null until Start has read a dump, which makes CreateDumpFileTask report an error
            // after a cancelled or failed read.
            if (_Data == null) return false;
            return true;
        }

        public Mem GetOutputDs()
        {
            return _Data;
        }

        public bool IsSettingsAvailable()
        {
            // This task never carries settings, so consumers get false here and null from
            // GetSettings.
            return false;
        }

        public Settings GetSettings()
        {
            return null;
        }
    }
}
