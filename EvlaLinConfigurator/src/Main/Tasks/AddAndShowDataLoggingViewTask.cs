/*
 * A task that opens the data-logging settings view for one device and completes synchronously.
 * Start either records a user cancellation or creates the view and selects it in the GUI. In both
 * cases it raises Done before returning.
 */
using System.Threading;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using EvlaLinConfigurator.GUI.Manager;

namespace EvlaLinConfigurator.Main.Tasks
{
    public class AddAndShowDataLoggingViewTask : TaskBase
    {
        private readonly DeviceIdent _deviceId;
        public AddAndShowDataLoggingViewTask(DeviceIdent deviceId)
        {
            _deviceId = deviceId;
        }
        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "AddAndShowDataLoggingViewTask>Start: Entered.");
            if (Token.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.USER_CANCELED;
                Log.Logger.LogEvent(LogEventType.Debug, 0, "AddAndShowDataLoggingViewTask>Start: User Canceled.");
            }
            else
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "AddAndShowDataLoggingViewTask>Start: Executing task.");
                // A new view is created for this device each time the task runs and is then made
                // the selected settings view.
                GuiMng.SelectSettingsView(DataLoggingView.Create(_deviceId));
                _Result = TaskResult.Success;
            }
            // Done is raised on both paths, so a caller waiting on this task always gets a result,
            // even when cancelled.
            OnUpdate(TaskUpdateType.Done);
        }
    }
}
