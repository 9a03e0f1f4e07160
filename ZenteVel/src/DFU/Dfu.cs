/*
 * Runs a firmware download as a task that reports its outcome and progress through the TaskBase
 * members. Start stores the cancellation token and marks the task in progress, then Begin calls
 * Program. Program checks the image and the token, creates a status object whose progress callback
 * feeds GetProgress, and has the factory build a programmer, which it starts. A continuation on
 * the UI scheduler turns the programmer's status into a bool and an error code, and Begin's own
 * continuation turns that into the task result and posts a Finished update. The status object
 * lives for one run only and is cleared at its end.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using ZalnoRix.Device.Dfu;
using ZenteVel.Dfu;

namespace ZenteVel.DFU
{
    public class Dfu : TaskBase, ITaskProgress 
    {
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private readonly DfuFile _DfuImage;
        private readonly IDfuProgrammerFactory _DfuFactory;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private TaskStatusAndControl _ProgramStatus;
        /// <summary>
        /// Last progress value copied from the status object; GetProgress returns it.
        /// </summary>
        private int _Progress;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
        private IDfuProgramTask _DfuProgrammer;
        /// <summary>
        /// Never changed after construction, so HasProgress always reports true.
        /// </summary>
        readonly bool _HasProgress = true;

        #region Constructors

        public Dfu(DfuFile DfuImage, IDfuProgrammerFactory DfuFactory)
        {
            _DfuImage = DfuImage;
            _DfuFactory = DfuFactory;
        }

        #endregion

        internal Task<bool> Program()
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Program: Enter method.");
            // Lets Program hand back a Task<bool> that completes from the programmer's
            // continuation: true only for Success, false for any other status, and cancelled only
            // by the early cancellation check.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // An invalid image fails at once with false and the image-validation error, and no
            // programmer is created.
            if (!_DfuImage.IsDfuFileValid())
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "Dfu>Program: Invalid Dfu file.");
                _Error = (int)DfuError.ImageValidationFailed;
                tcs.SetResult(false);
                return tcs.Task;
            }
            // Cancellation is checked only here, before programming starts; the task is cancelled
            // rather than set to false, which Begin tells apart through IsCanceled.
            if (_Cancel.IsCancellationRequested)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "Dfu>Program: User Cancelled.");
                _Error = TaskError.USER_CANCELED;
                tcs.TrySetCanceled();
                return tcs.Task;
            }

            // ProgramProgress is handed to the status object as its progress callback, together
            // with the current UI context.
            _ProgramStatus = new TaskStatusAndControl(ProgramProgress, UiContext.CurrentContext);
            _DfuProgrammer = _DfuFactory.LoadFirmware(_DfuImage, _ProgramStatus);

            Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Program: Start Programming.");
            // The continuation runs on the UI scheduler, so it shares a scheduler with Begin's
            // continuation.
            _DfuProgrammer.Start().ContinueWith(prevTask =>
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Program: Programming finished.");
                    // Starts as CommandFailed so that a faulted programmer task, whose Result
                    // throws AggregateException, is reported as false with
                    // DfuError.CommandFailure.
                    EFirmwareDownloadStatus returnValue = EFirmwareDownloadStatus.CommandFailed;
                    try
                    {
                        returnValue = prevTask.Result;
                    }
                    catch (AggregateException ex)
                    {
                        Log.Logger.LogEvent(LogEventType.Error, 0, "Dfu>Program. Error occured in Program task. Exception: {0}", ex.InnerException);
                    }
                    Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Program. Result is {0}.", returnValue);
                    if (returnValue == EFirmwareDownloadStatus.Success)
                    {
                        tcs.SetResult(true);
                    }
                    else
                    {
                        tcs.SetResult(false);
                    }

                    // Maps the programmer status onto _Error; Success and any status not listed
                    // leave _Error as it was. Some cases store a DfuError cast to int, others a
                    // TaskError constant.
                    switch (returnValue)
                    {
                        case EFirmwareDownloadStatus.ErrorStorageOverflow:
                            _Error = (int)DfuError.StorageOverFlow;
                            break;
                        case EFirmwareDownloadStatus.ImageValidationFailed:
                            _Error = (int)DfuError.ImageValidationFailed;
                            break;
                        case EFirmwareDownloadStatus.CommandFailed:
                            _Error = (int)DfuError.CommandFailure;
                            break;
                        case EFirmwareDownloadStatus.ErrorProtocol:
                            _Error = (int)DfuError.ProtocolError;
                            break;
                        case EFirmwareDownloadStatus.UserCancelled:
                            _Error = (int)DfuError.UserCancel;
                            break;
                        case EFirmwareDownloadStatus.BootloaderVersionUnsupported:
                            _Error = TaskError.DFU_BOOTLOADER_VERSION_UNSUPPORTED;
                            break;
                        case EFirmwareDownloadStatus.EraseFailure:
                            _Error = TaskError.DFU_ERASE_FAILED;
                            break;
                        case EFirmwareDownloadStatus.DownloadFailure:
                            _Error = TaskError.DFU_PROGRAM_FAILED;
                            break;
                        case EFirmwareDownloadStatus.VerifyFailure:
                            _Error = TaskError.DFU_VERIFY_FAILED;
                            break;
                        case EFirmwareDownloadStatus.DeviceNotAvailable:
                            _Error = TaskError.DFU_DEVICE_FAILED_TO_ENTER_DFU_MODE;
                            break;
                        case EFirmwareDownloadStatus.Success:
                        default:
                            break;
                    }
                    // Once cleared, progress callbacks that arrive late do nothing, through the
                    // null check in ProgramProgress.
                    _ProgramStatus = null;
                    Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Program: Exit method.");
                }, UiContext.CurrentSch);

            return tcs.Task;
        }

        /// <summary>
        /// Progress callback: copies the status object's progress into _Progress and raises a
        /// ProgressUpdate.
        /// </summary>
        private void ProgramProgress()
        {
            if (!(_ProgramStatus is null))
                // Check to see if it has been nulled out by a previous running thread.
            {
                _Progress = _ProgramStatus.Progress;
                OnUpdate(TaskUpdateType.ProgressUpdate);
            }
        }

        /// <summary>
        /// Maps Program's outcome onto _Result: cancelled gives Error, false gives Error, true
        /// gives Finished.
        /// </summary>
        private void Begin()
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Begin: Enter method.");
            Program().ContinueWith(prevTask2 =>
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Begin: Firmware Update Finished.");

                    // IsCanceled is tested first because reading Result on a cancelled task
                    // throws.
                    if (prevTask2.IsCanceled)
                    {
                        Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Begin: cancelled.");
                        _Result = TaskResult.Error;
                    }
                    else if (!prevTask2.Result)
                    {
                        Log.Logger.LogEvent(LogEventType.Error, 0, "Dfu>Begin: Program not successful.");

                        _Result = TaskResult.Error;
                    }
                    else
                    {
                        Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Begin: Program successful.");

                        _Result = TaskResult.Finished;
                    }

                    Log.Logger.LogEvent(LogEventType.Information, 0, "Dfu>Begin: Notify TaskGroup. Exit.");
                    // The Finished update is posted to the UI context only after _Result is set,
                    // so listeners see the final result.
                    UiContext.CurrentContext.Post(
                        o =>
                            {
                                OnUpdate(TaskUpdateType.Finished);
                            }, null);
                }, UiContext.CurrentSch);
        }

        #region ITask Implementation

        public override void Start(ITask Source, CancellationToken Token)
        {
            // The token must be stored before Begin, because Program reads _Cancel.
            _Cancel = Token;
            _Result = TaskResult.InProgress;
            Begin();
        }

        #endregion

        #region ITask Progress Implementation

        public bool HasProgress()
        {
            return _HasProgress;
        }
        public int GetProgress()
        {
            return _Progress;
        }

        #endregion
    }
}
