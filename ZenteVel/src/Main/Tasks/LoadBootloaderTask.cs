/*
 * Decides whether a bootloader must be flashed when moving a device from its current firmware to a
 * target firmware, and if so flashes it through a hidden task group that runs a DFU task. The
 * manifest is queried for required bootloaders tied to each app version. A bootloader is loaded
 * only when the target version requires one and the current version does not. Validation failures
 * end the task at once with a specific error code, while the flashing result arrives later through
 * the group's Finished event. Progress is set to 10 once the image validates and then follows the
 * group's updates up to 100.
 */
using System;
using System.Threading;
using ZenteVel.DFU;
using ZenteVel.Devices;
using ZenteVel.Dfu;
using ZenteVel.Logging;
using ZenteVel.Package.Manifest;
using ZenteVel.Tasks;
using ZenteVel.Versioning;

namespace ZenteVel.Main.Tasks
{
    public class LoadBootloaderTask : TaskBase, ITaskProgress
    {
        private readonly IDfuProgrammerFactory _DfuFactory;
        private readonly DeviceIdent _CurrentDeviceId;
        private readonly FwVersion _CurrentVersion;
        private readonly DeviceIdent _TargetDeviceId;
        private readonly FwVersion _TargetVersion;
        private readonly FwManifestMng _FirmwareMng;
        /// <summary>
        /// Read by GetProgress; 0 until the image validates, then 10 to 100.
        /// </summary>
        private int _Progress;
        /// <summary>
        /// Kept in a field so the Finished handler can read its ErrorCode after Start has returned.
        /// </summary>
        private TaskGroup _TskGrp;

        public LoadBootloaderTask(DeviceIdent CurrentId, FwVersion CurrentVersion, DeviceIdent TargetId,
                                  FwVersion TargetVersion, FwManifestMng FirmwareMng, IDfuProgrammerFactory DfuFactory)
        {
            _CurrentDeviceId = CurrentId;
            _CurrentVersion = CurrentVersion;
            _TargetDeviceId = TargetId;
            _TargetVersion = TargetVersion;
            _FirmwareMng = FirmwareMng;
            _DfuFactory = DfuFactory;
        }

        // Base Overrides.
        ///////////////////////////////////////////////////////////////////////

        public override void Start(ITask Source, CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: starting task execution.");
            _Cancel = Token;

            _Result = TaskResult.InProgress;

            if (_Cancel.IsCancellationRequested)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: User Cancelled.");
                _Error = TaskError.USER_CANCELED;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            //Try getting based on the version.
            var currentBootloaders = _FirmwareMng.Find(FwType.Bootloader, _CurrentDeviceId.Key, InstallType.Required,
                                                new DeviceFwSpecs(_CurrentDeviceId.Key, FwType.App, _CurrentVersion));

            // Repeats the query above for the target app version. Both lists are needed to tell
            // whether the upgrade newly requires a bootloader.
            var targetBootloaders = _FirmwareMng.Find(FwType.Bootloader, _CurrentDeviceId.Key, InstallType.Required,
                                                 new DeviceFwSpecs(_TargetDeviceId.Key, FwType.App, _TargetVersion));

            // More than one match makes the choice ambiguous, so the task stops rather than pick
            // one.
            if (currentBootloaders.Count > 1 || targetBootloaders.Count > 1)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0,
                                    "LoadBootloaderTask>Start: Error: More than one bootloader firmware found.");
                _Error = TaskError.BOOTLOADER_FIRMWARE_MULTIPLE_FOUND;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // Only the first entry needs checking because the previous check left at most one
            // entry per list.
            if ((currentBootloaders.Count > 0 && currentBootloaders[0].IsError) || (targetBootloaders.Count > 0 && targetBootloaders[0].IsError))
            {
                Log.Logger.LogEvent(LogEventType.Error, 0,
                                    "LoadBootloaderTask>Start: Error: No revision in firmware but check has a revision.");
                _Error = TaskError.BOOTLOADER_FIRMWARE_REVISION_CONFLICT;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            bool updateBootloader = false;
            // Every other combination skips loading: either the target needs no bootloader or the
            // current firmware already needs one. For example, one match on each side leaves
            // updateBootloader false.
            if (currentBootloaders.Count == 0 && targetBootloaders.Count == 1)
            {
                updateBootloader = true;
            }

            if (!updateBootloader)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0,
                                    "LoadBootloaderTask>Start: No bootloader required. Skipping loading bootloader.");
                _Result = TaskResult.Finished;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            DfuFile dfu = null;
            // Indexing is in range here, because targetBootloaders holds exactly one entry.
            var str = targetBootloaders[0].FwManifestDef.DfuFile.OpenSync();
            // A null stream leaves dfu null, which the next check reports as
            // BOOTLOADER_ERROR_OBTAINING_BOOTLOADER.
            if (str != null)
            {
                dfu = new DfuFile(str);
                dfu.Init();
            }

            if (dfu == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "LoadBootloaderTask>Start: Error obtaining bootloader.");
                _Error = TaskError.BOOTLOADER_ERROR_OBTAINING_BOOTLOADER;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            //Validate Checksum.
            if (!dfu.IsDfuFileValid())
            {
                Log.Logger.LogEvent(LogEventType.Error, 0,
                                    "LoadBootloaderTask>Start: Bootloader found but validation of the dfu image failed.");
                _Error = TaskError.BOOTLOADER_INVALID;
                _Result = TaskResult.Error;
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            // The first 10 percent marks that the image was obtained and validated before flashing
            // starts.
            _Progress = 10;

            _TskGrp = new TaskGroup(null) {Hidden = true};
            _TskGrp.AddTask(new DFU.Dfu(dfu,_DfuFactory), "Loading Bootloader");

            // Handlers are attached before the group's Start call, so events raised during that
            // call are not missed.
            _TskGrp.Finished += (sender, e) =>
            {
                Log.Logger.LogEvent(LogEventType.Information, 0,
                                    "LoadBootloaderTask>Start: Entered finished event.");
                // Any group error is reported as BOOTLOADER_DOWNLOAD_FAILED; the group's own code
                // is not passed on.
                if (_TskGrp.ErrorCode == TaskError.NO_ERROR)
                {
                    _Result = TaskResult.Finished;
                }
                else
                {
                    _Error = TaskError.BOOTLOADER_DOWNLOAD_FAILED;
                    _Result = TaskResult.Error;
                }
                Log.Logger.LogEvent(LogEventType.Information, 0,
                                    "LoadBootloaderTask>Start: Calling OnUpdate with finished.");

                // OnUpdate is posted to the UI context rather than called here, so listeners
                // receive Finished through that context and not on the thread that raised the
                // group's event.
                UiContext.CurrentContext.Post(o => OnUpdate(TaskUpdateType.Finished), null);
            };

            // For example, a group progress of 50 gives 10 + 45 = 55, and a progress of 100 gives
            // 100.
            _TskGrp.UpdateEvent += (TaskGroup sender, TaskGroup.TaskGroupUpdateEventArgs e) =>
            {
                // Each update maps e.Progress onto the remaining 90 percent and replaces the value
                // on top of the initial 10.
                _Progress = 10 + e.Progress * 90 / 100;
            };

            // HMI updates from the group pass straight through to this task's listeners.
            _TskGrp.UpdateHmi += (sender, e) => OnHmiUpdate(e);

            _TskGrp.Start();
        }

        /// <inheritdoc cref="ITaskProgress.HasProgress"/>
        public bool HasProgress()
        {
            return true;
        }

        /// <inheritdoc cref="ITaskProgress.GetProgress"/>
        public int GetProgress()
        {
            return _Progress;
        }
    }
}
