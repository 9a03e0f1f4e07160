/*
 * Waits for the user to reboot a device out of a bad DFU state and reports progress to a prompt
 * GUI. Start arms a System.Threading.Timer that fires every PERIODIC_TIME ms on a thread-pool
 * thread and posts each check to the given SynchronizationContext. Each check counts DFU devices,
 * reads the device's status, pushes both to the GUI, and completes the returned task with true
 * once the device is Ready with no device in DFU mode. The user's cancel completes it with false,
 * and a cancelled token cancels it. Each end stops and disposes the timer, so an instance serves a
 * single Start.
 */
using System.Threading;
using System.Threading.Tasks;
using ZenteVel.Devices;
using ZenteVel.Logging;
using EvlaLinConfigurator.Main.Entity;

namespace EvlaLinConfigurator.Main.Tasks
{
    public class UserRebootDevice
    {
        private const int PERIODIC_TIME = 500;

        private SynchronizationContext _SyncContext;

        private DeviceIdent _DeviceId;

        private CancellationToken _Cancel;

        /// <summary>
        /// Stays null until Start runs, so a cancel callback that arrives before Start does
        /// nothing.
        /// </summary>
        private TaskCompletionSource<bool> _Tcs;

        private Timer _Tmr_Periodic;

        private InfoDfu.IRebootDfuGui _RebootHmi;

        public UserRebootDevice(SynchronizationContext SyncContext, DeviceIdent DeviceId, InfoDfu.IRebootDfuGui RebootHmi)
        {
            _SyncContext = SyncContext;
            _DeviceId = DeviceId;
            // Created stopped (Timeout.Infinite); Start begins polling.
            _Tmr_Periodic = new Timer(Tmr_Periodic_Elapsed, null, Timeout.Infinite, Timeout.Infinite);
            _RebootHmi = RebootHmi;
            // The cancel callback is hooked up in the constructor, so it can fire at any time
            // after construction.
            RebootHmi.RegisterCancelCallback(UserCancelledOperation);
        }

        public Task<bool> Start(CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>Start: Entered.");
            _Cancel = Token;
            _Tcs = new TaskCompletionSource<bool>();
            _Tmr_Periodic.Change(PERIODIC_TIME, PERIODIC_TIME);
            return _Tcs.Task;
        }

        private void UserCancelledOperation()
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>UserCancelledOperation: Entered.");
            // The IsCompleted check keeps a late cancel, made after success or token cancellation,
            // from completing the task twice or disposing the timer again.
            if (_Tcs != null && !_Tcs.Task.IsCompleted)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>UserCancelledOperation: Cancel.");
                _Tcs.SetResult(result: false);
                _Tmr_Periodic.Change(Timeout.Infinite, Timeout.Infinite);
                _Tmr_Periodic.Dispose();
            }
        }

        private void Tmr_Periodic_Elapsed(object stateInfo)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>Tmr_Periodic_Elapsed: Entered.");
            // Ticks arrive off the context thread, and posting moves device queries and GUI
            // updates onto it. Ticks already queued can still run after completion, which is why
            // completion is checked before acting.
            _SyncContext.Post(delegate
            {
                TimerCallbackOnSyncThread();
            }, null);
        }

        private void TimerCallbackOnSyncThread()
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>TimerCallbackOnSyncThread: Entered.");
            if (_Cancel.IsCancellationRequested)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>TimerCallbackOnSyncThread: Cancelled.");
                // TrySetCanceled returns false if the task already ended, for example by a user
                // cancel, and the timer is then left as it is.
                if (_Tcs.TrySetCanceled())
                {
                    _Tmr_Periodic.Change(Timeout.Infinite, Timeout.Infinite);
                    _Tmr_Periodic.Dispose();
                }
                return;
            }
            // Maps the count as follows: 0 gives None, 1 gives One, 2 or more gives MoreThanOne.
            InfoDfu.ProgramModeDevices programModeDevices = InfoDfu.ProgramModeDevices.None;
            int numOfDevicesInDfuMode = DeviceEntity.Factory.GetNumOfDevicesInDfuMode();
            if (numOfDevicesInDfuMode == 1)
            {
                programModeDevices = InfoDfu.ProgramModeDevices.One;
            }
            else if (numOfDevicesInDfuMode > 1)
            {
                programModeDevices = InfoDfu.ProgramModeDevices.MoreThanOne;
            }
            // The state stays NotPresent when no entity exists, and also for any status other than
            // Ready or the four problem statuses.
            InfoDfu.DeviceState deviceState = InfoDfu.DeviceState.NotPresent;
            DeviceEntity deviceEntity = DeviceEntity.GetDeviceEntity(_DeviceId.DeviceId);
            if (deviceEntity != null)
            {
                if (deviceEntity.Status == DeviceStatus.Ready)
                {
                    deviceState = InfoDfu.DeviceState.Ready;
                }
                else if (deviceEntity.Status == DeviceStatus.DeviceProblem || deviceEntity.Status == DeviceStatus.DriverProblem || deviceEntity.Status == DeviceStatus.NoDriver || deviceEntity.Status == DeviceStatus.NoComms)
                {
                    deviceState = InfoDfu.DeviceState.Problem;
                }
            }
            _RebootHmi.UpdateStatus(programModeDevices, deviceState);
            // Ready alone is not enough: the device must be Ready while no device at all is
            // counted in DFU mode.
            if (deviceEntity != null && deviceEntity.Status == DeviceStatus.Ready && numOfDevicesInDfuMode == 0)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>TimerCallbackOnSyncThread: Conditions met.");
                if (!_Tcs.Task.IsCompleted)
                {
                    Log.Logger.LogEvent(LogEventType.Debug, 0, "UserRebootDevice>TimerCallbackOnSyncThread: Mark task as complete.");
                    _Tcs.SetResult(result: true);
                    _Tmr_Periodic.Change(Timeout.Infinite, Timeout.Infinite);
                    _Tmr_Periodic.Dispose();
                }
            }
        }
    }
}
