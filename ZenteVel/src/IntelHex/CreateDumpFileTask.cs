/*
 * Writes the memory data produced by the preceding task into a package and saves that package to a
 * file. Start first checks cancellation, then requires the source task to expose ITaskData with
 * data available. Each failure sets an error code and reports Finished without touching the
 * package or the file.
 */
using System.Threading;
using ZenteVel.FileAccess;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using ZenteVel.Utility;

namespace ZenteVel.IntelHex
{
    public class CreateDumpFileTask : TaskBase
    {
        private IFileIO _FileInfo;
        private IPackage _Package;

        public CreateDumpFileTask(IFileIO FileInfo, IPackage Package)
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
                Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. Cancelled");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // The data comes from the task passed as Source, so this task only works after one
            // that implements ITaskData, such as ReadDumpFileTask.
            ITaskData prevTaskData = Source as ITaskData;

            if (prevTaskData == null)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.MEMDUMP_ITaskSet_UNSUPPORTED;
                Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. Settings not in previous task.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            if (!prevTaskData.IsDsAvailable())
            {
                _Result = TaskResult.Error;
                _Error = TaskError.MEMDUMP_ITaskSet_GETDS_UNSUPPORTED;
                OnUpdate(TaskUpdateType.Finished);
                Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. DS Settings not available.");
                return;
            }

            // The dump is added to the package before the package is serialized, so the saved file
            // contains it.
            _Package.AddDataDump(prevTaskData.GetOutputDs());

            _FileInfo.SaveSync(_Package.GetPackage());

            _Result = TaskResult.Finished;
            Log.Logger.LogEvent(LogEventType.Warning, 0, "CreateDumpFileTask>Start. Success.");
            OnUpdate(TaskUpdateType.Finished);
        }
    }
}
