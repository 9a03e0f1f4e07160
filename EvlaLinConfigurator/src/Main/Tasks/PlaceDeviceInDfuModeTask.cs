/*
 * Puts one device into DFU mode and checks that it is usable. Start sends the enter-DFU command.
 * When that succeeds, a CheckTimer waits up to START_DELAY for any device to appear in DFU mode;
 * exactly one is required. A second CheckTimer then waits up to DFU_DRIVER_INIT_DELAY for the DFU
 * driver to report valid. If it never does, the user is prompted to reboot the device through
 * UserRebootDevice, and after a successful reboot Retry sends the command again. Continuations run
 * on the UI scheduler, and Done is posted to the UI context.
 */
using System.Threading;
using System.Windows;
using ZalnoRix.Main;
using ZenteVel;
using ZenteVel.Devices;
using ZenteVel.GUI.TaskProgress;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using ZenteVel.Utility;
using EvlaLinConfigurator.Main.Entity;

namespace EvlaLinConfigurator.Main.Tasks
{
    public class PlaceDeviceInDfuModeTask : TaskBase
    {
        /// <summary>
        /// 360000 ms is six minutes.
        /// </summary>
        private const int START_DELAY = 360000;

        /// <summary>
        /// Limit in milliseconds for the driver-validity check once a DFU device has been seen.
        /// </summary>
        private const int DFU_DRIVER_INIT_DELAY = 500;

        private DeviceIdent _DeviceId;

        private ITask _EnterDfuTask;

        /// <summary>
        /// The reboot prompt is shared with UserRebootDevice, which pushes status to it. It is also
        /// cast to IProgressUserPromptGui to show and hide it through OnHmiUpdate.
        /// </summary>
        private InfoDfu.IRebootDfuGui _RebootHmi;

        /// <summary>
        /// Replaced with a new instance each time the driver check fails, so each reboot prompt
        /// gets its own wait.
        /// </summary>
        private UserRebootDevice _RebootTask;

        public PlaceDeviceInDfuModeTask(DeviceIdent DeviceId, InfoDfu.IRebootDfuGui RebootHmi)
        {
            _DeviceId = DeviceId;
            _RebootHmi = RebootHmi;
        }

        private void PutDeviceInDfuFinished(object sender, TaskUpdateEventArgs e)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>PutDeviceInDfuFinished: Entered Method.");
            if (e.Reason != TaskUpdateType.Done)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>PutDeviceInDfuFinished: Not finished.");
            }
            else if (((ITask)sender).TaskStatus() == TaskResult.Error)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "PlaceDeviceInDfuModeTask>PutDeviceInDfuFinished: Could not put device in DFU mode.");
                // The enter-DFU command itself failed.
                _Error = TaskError.DFU_COMMAND_FAILED;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Done);
            }
            else
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>PutDeviceInDfuFinished: Start check that device is in DFU mode.");
                // The continuation runs on the UI scheduler, and the token from Start is passed
                // in. CheckTimerContinueWith treats a cancelled timer task as a user cancellation.
                new CheckTimer(500, START_DELAY, () => DeviceEntity.Factory.GetNumOfDevicesInDfuMode() > 0).Start(_Cancel).ContinueWith(CheckTimerContinueWith, UiContext.CurrentSch);
            }
        }

        private void CheckTimerContinueWith(System.Threading.Tasks.Task<bool> PrevTask)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>CheckTimerContinueWith: Check Finished.");
            if (PrevTask.IsCanceled)
            {
                _Result = TaskResult.Error;
                // This code is used for every user cancellation in this task, including cancelling
                // the reboot prompt.
                _Error = TaskError.DFU_REBOOT_USER_CANCELLED;
                Log.Logger.LogEvent(LogEventType.Error, 0, "PlaceDeviceInDfuModeTask>CheckTimerContinueWith: User Canceled.");
                UiContext.CurrentContext.Post(delegate
                {
                    OnUpdate(TaskUpdateType.Done);
                }, null);
            }
            else if (!PrevTask.Result)
            {
                _Result = TaskResult.Error;
                // No DFU device appeared before the six-minute wait ended.
                _Error = TaskError.DFU_DEVICE_FAILED_TO_ENTER_DFU_MODE;
                Log.Logger.LogEvent(LogEventType.Error, 0, "PlaceDeviceInDfuModeTask>CheckTimerContinueWith: No DFU devices connected.");
                UiContext.CurrentContext.Post(delegate
                {
                    OnUpdate(TaskUpdateType.Done);
                }, null);
            }
            else if (DeviceEntity.Factory.GetNumOfDevicesInDfuMode() > 1)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.DFU_MORE_THAN_ONE_DEVICE_DETECTED;
                Log.Logger.LogEvent(LogEventType.Error, 0, "PlaceDeviceInDfuModeTask>CheckTimerContinueWith: More than one DFU device connected.");
                UiContext.CurrentContext.Post(delegate
                {
                    OnUpdate(TaskUpdateType.Done);
                }, null);
            }
            else
            {
                // The driver is given a short extra window to become valid after the device
                // appears; a false result leads to the reboot prompt, not an error.
                new CheckTimer(25, DFU_DRIVER_INIT_DELAY, () => DeviceEntity.Factory.IsDfuDeviceValid()).Start(_Cancel).ContinueWith(IsDfuValidContinuation, UiContext.CurrentSch);
            }
        }

        private void IsDfuValidContinuation(System.Threading.Tasks.Task<bool> PrevTask)
        {
            if (PrevTask.IsCanceled)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.DFU_REBOOT_USER_CANCELLED;
                Log.Logger.LogEvent(LogEventType.Error, 0, "PlaceDeviceInDfuModeTask>IsDfuValidContinuation: User Canceled.");
                UiContext.CurrentContext.Post(delegate
                {
                    OnUpdate(TaskUpdateType.Done);
                }, null);
            }
            else if (!PrevTask.Result)
            {
                _RebootTask = new UserRebootDevice(UiContext.CurrentContext, _DeviceId, _RebootHmi);
                // The reboot wait completes on the UI scheduler. The prompt is shown right after
                // polling starts and is hidden in RebootTaskContinueWith whatever the outcome.
                _RebootTask.Start(_Cancel).ContinueWith(RebootTaskContinueWith, UiContext.CurrentSch);
                Log.Logger.LogEvent(LogEventType.Error, 0, "PlaceDeviceInDfuModeTask>IsDfuValidContinuation: DFU driver is in a bad state. Prompting user to reboot device.");
                OnHmiUpdate((IProgressUserPromptGui)_RebootHmi, TaskHmiMode.Start);
            }
            else
            {
                _Result = TaskResult.Success;
                Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>IsDfuValidContinuation: Success. One device in DFU mode.");
                Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>IsDfuValidContinuation: Notify TaskGroup. Exit.");
                UiContext.CurrentContext.Post(delegate
                {
                    OnUpdate(TaskUpdateType.Done);
                }, null);
            }
        }

        private void RebootTaskContinueWith(System.Threading.Tasks.Task<bool> PrevTas)
        {
            // The prompt is hidden first, so it closes on cancel and on success alike.
            OnHmiUpdate((IProgressUserPromptGui)_RebootHmi, TaskHmiMode.Stop);
            // Both a cancelled token and the user pressing cancel end the task with DFU_REBOOT_USER_CANCELLED.
            if (PrevTas.IsCanceled || !PrevTas.Result)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>RebootTaskContinueWith: User has canceled.");
                _Result = TaskResult.Error;
                _Error = TaskError.DFU_REBOOT_USER_CANCELLED;
                UiContext.CurrentContext.Post(delegate
                {
                    OnUpdate(TaskUpdateType.Done);
                }, null);
            }
            else
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>RebootTaskContinueWith: Will attempt again to place device in DFU mode.");
                // A retry goes back through PutDeviceInDfuFinished, so the full DFU wait and
                // driver check run again. No retry count is kept: it repeats as long as the user
                // completes the reboot.
                Retry();
            }
        }

        private void Retry()
        {
            // Sends the same command as Start. _Result already holds Active from the first Start
            // and is not set again.
            _EnterDfuTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.EnterDfuMode);
            _EnterDfuTask.Update += PutDeviceInDfuFinished;
            _EnterDfuTask.Start(null, _Cancel);
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>Start: Start.");
            // Kept in _Cancel because every later step (the timers, the reboot wait and retries)
            // uses this same token.
            _Cancel = Token;
            if (_Cancel.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.USER_CANCELED;
                Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>Start: Cancelled.");
                OnUpdate(TaskUpdateType.Done);
                return;
            }
            Log.Logger.LogEvent(LogEventType.Debug, 0, "PlaceDeviceInDfuModeTask>Start: Send command to place device in DFU mode.");
            _EnterDfuTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.EnterDfuMode);
            _EnterDfuTask.Update += PutDeviceInDfuFinished;
            _EnterDfuTask.Start(null, _Cancel);
            _Result = TaskResult.Active;
        }
    }
}
