using System.Threading;
using System.Threading.Tasks;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using ZenteVel.Utility;

namespace ZenteVel.GUI.SyncContext
{
    /// <summary>
    /// This task is meant to be used to wait for the UiSyncContext to enter the event loop
    /// on the main UI Thread.  Once the context is initialized, this task will continue
    /// </summary>
    public class WaitForUiContextInitTask : TaskBase
    {
        void StartTask()
        {
            // The task's result is true once UiContext.IsInit holds, and false if CheckTimer gives
            // up.
            var checkTimer = new CheckTimer(250, 10000,
                                            () => UiContext.IsInit);

            // The continuation runs on the thread pool, because the UI context may not be running
            // yet.
            checkTimer.Start(_Cancel).ContinueWith(ret =>
            {
                //Post to allow the CheckTimer task to actually finish via continuation
                UiContext.CurrentContext.Post(state => { MethodToContinue(ret); }, null);
            }, TaskScheduler.Default);
        }

        void MethodToContinue(Task<bool> PrevTask)
        {
            // The cancel case is checked first, because reading Result on a cancelled task throws.
            if (PrevTask.IsCanceled)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.USER_CANCELED;
                Log.Logger.LogEvent(LogEventType.Information, 0, "WaitForUiContextInitTask>StartTask: User canceled.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            if (PrevTask.Result)
            {
                _Result = TaskResult.Finished;
                Log.Logger.LogEvent(LogEventType.Information, 0, "WaitForUiContextInitTask>StartTask: Sync obtained.");
            }
            else
            {
                _Result = TaskResult.Error;
                // Error 100 is used when the UI context never reported that it was initialised.
                _Error = TaskError.GENERAL_UNKNOWN;
                Log.Logger.LogEvent(LogEventType.Error, 0, "WaitForUiContextInitTask>StartTask: Sync not obtained.");
            }
            OnUpdate(TaskUpdateType.Finished);

        }

        // Base Overrides
        ///////////////////////////////////////////////////////////////////////

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "WaitForUiContextInitTask>Start: Start.");
            // The token must be stored before StartTask, which passes _Cancel to the timer.
            _Cancel = Token;

            _Result = TaskResult.InProgress;
            StartTask();
        }
    }
}
