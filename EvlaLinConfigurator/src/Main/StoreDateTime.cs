/*
 * Writes the PC's current local time and then its date to a device as two chained device tasks.
 * Start sends hour, minute and second. On success, StoreTimeFinished sends the year, month and
 * day, and StoreDateFinished sets the final result. Each run reports Done through OnUpdate on the
 * first failure or after the date write, and both writes use the token given to Start.
 */
using System;
using System.Threading;
using ZenteVel.Devices;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Tasks;
using EvlaLinConfigurator.Main.Entity;

namespace EvlaLinConfigurator.Main
{
    public class StoreDateTime : TaskBase
    {
        private DeviceIdent _DeviceId;
        /// <summary>
        /// Holds whichever device write is in progress: first the time task, then the date task
        /// that replaces it.
        /// </summary>
        private ITask _DeviceEntityTask;

        public StoreDateTime(DeviceIdent DeviceId)
        {
            _DeviceId = DeviceId;
        }

        private void StoreTimeFinished(object sender, TaskUpdateEventArgs e)
        {
            // Progress updates other than Done are ignored, so the date write starts only after
            // the time write has fully finished.
            if (e.Reason != TaskUpdateType.Done)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>StoreTimeFinished: Not finished. Exiting.");
            }
            else if (((ITask)sender).TaskStatus() == TaskResult.Error)
            {
                // This marks a failed time write; the date is then not written at all.
                _Error = TaskError.SETTINGS_SET_TIME_FAILED;
                _Result = TaskResult.Error;
                Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>StoreTimeFinished: Error: {0}.", _Error);
                OnUpdate(TaskUpdateType.Done);
            }
            else
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>StoreTimeFinished: Store date to device.");
                DateTime now = DateTime.Now;
                // The year is sent as an offset from 2000, so 2024 becomes 24. The byte cast only
                // holds years 2000 to 2255. The date is read from the clock here, separately from
                // the time read in Start.
                _DeviceEntityTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.StoreClockDate, new Mem(new ZalnoRix.Main.DataSegment(0, 3, (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day)));
                _DeviceEntityTask.Update += StoreDateFinished;
                _DeviceEntityTask.Start(null, _Cancel);
            }
        }

        private void StoreDateFinished(object sender, TaskUpdateEventArgs e)
        {
            if (e.Reason != TaskUpdateType.Done)
            {
                Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>StoreDateFinished: Not finished. Exiting.");
                return;
            }
            // Only Done updates reach this point, and both branches end with a single Done
            // notification.
            if (((ITask)sender).TaskStatus() == TaskResult.Error)
            {
                // This marks a failed date write after the time was already stored.
                _Error = TaskError.SETTING_SET_DATE_FAILED;
                _Result = TaskResult.Error;
                Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>StoreDateFinished: Error: {0}.", _Error);
            }
            else
            {
                _Result = TaskResult.Success;
                Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>StoreDateFinished: Success.");
            }
            OnUpdate(TaskUpdateType.Done);
        }

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>Start: Entered.");
            _Cancel = Token;
            // An already cancelled token finishes at once with USER_CANCELED, and nothing is sent
            // to the device.
            if (_Cancel.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.USER_CANCELED;
                Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>Start: Cancelled.");
                OnUpdate(TaskUpdateType.Done);
                return;
            }
            Log.Logger.LogEvent(LogEventType.Debug, 0, "StoreDateTime>Start: Writing time to device.");
            DateTime now = DateTime.Now;
            _DeviceEntityTask = DeviceEntity.CreateTask(_DeviceId, ITaskType.StoreClockTime, new Mem(new ZalnoRix.Main.DataSegment(0, 3, (byte)now.Hour, (byte)now.Minute, (byte)now.Second)));
            _DeviceEntityTask.Update += StoreTimeFinished;
            // Marked Active before the device task is started, so a device task that reports Done
            // inside its Start leaves the result that StoreTimeFinished set.
            _Result = TaskResult.Active;
            _DeviceEntityTask.Start(null, _Cancel);
        }
    }

}
