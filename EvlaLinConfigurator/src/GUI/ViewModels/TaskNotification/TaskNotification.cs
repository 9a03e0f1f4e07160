/*
 * Tracks one running task group for the notification popup: progress, current step text, hang
 * state, error text and any user-prompt popup the group raises. It subscribes to the group's
 * update and HMI events in the constructor, unsubscribes once the group reports success or error,
 * and then calls the finish callback so the owning list can react. HMI events store or drop the
 * prompt popup; a close request from the popup either cancels the group or only hides the popup,
 * and the owner is told through the popup callback. Close cancels a running group and asks the
 * owner to remove this entry only after the group has finished.
 */
using System;
using System.Collections.Generic;
using ZenteVel.GUI;
using ZenteVel.Tasks;
using ZenteVel.Devices;
using ZenteVel.GUI.TaskProgress;
using EvlaLinConfigurator.GUI.Manager;

namespace EvlaLinConfigurator.GUI.ViewModels.TaskNotification
{
    public class TaskNotification : ViewBase
    {
        private TaskGroup _TaskGrp;
        private Action<TaskNotification> _FinishCallback;
        private Action<TaskNotification> _CloseCallback;
        private Action<object, TaskHmiMode> _HmiPopupOpenCallback;
        private string _DeviceCultureName;
        private bool _IsError;
        private IProgressUserPromptGui _PopupHmi;
        private Command _CClose;
        private Command _COpenPopup;
        private Command _CErrorReport;
        private string _ErrorMsg = "test";

        /// <summary>
        /// DeviceName is used only as the prefix of DeviceNameSerial. The three callbacks are
        /// invoked without null checks, so the owner must supply all of them.
        /// </summary>
        public TaskNotification(TaskGroup TaskGrp, string DeviceName, Action<TaskNotification> FinishCallback, Action<TaskNotification> CloseCallback, Action<object, TaskHmiMode> HmiPopupOpenCallback)
        {
            if (TaskGrp == null)
            {
                throw new ArgumentNullException("TaskGrp cannot be null.");
            }

            _TaskGrp = TaskGrp;
            _DeviceCultureName = DeviceName;
            _FinishCallback = FinishCallback;
            _CloseCallback = CloseCallback;
            _HmiPopupOpenCallback = HmiPopupOpenCallback;
            // These subscriptions keep this object reachable from the group until they are removed
            // on success or error.
            _TaskGrp.UpdateEvent += new TaskGroup.DeviceListUpdateHandler(TaskGroupUpdateEvent);
            _TaskGrp.UpdateHmi += new TaskHmiUpdateEventHandler(TaskGroupUpdateHmiEvent);

            // Commands
            _CClose = new Command(CmdClose, true);
            _COpenPopup = new Command(CmdOpenPopup, true);
            _CErrorReport = new Command(CmdErrorReport, true);
        }

        public TaskGroup TaskGrp
        {
            get { return _TaskGrp; }
        }

        public Command CClose
        {
            get { return _CClose; }
        }

        public Command COpenPopup
        {
            get { return _COpenPopup; }
        }

        public Command CErrorReport
        {
            get { return _CErrorReport; }
        }

        /// <summary>
        /// Only the first required device is used; for example, a name of "Pump" and serial 1234
        /// give "Pump - 1234". With no required devices the result is null.
        /// </summary>
        public string DeviceNameSerial
        {
            get
            {
                if (_TaskGrp.RequiredList.Count == 0)
                {
                    return null;
                }

                return _DeviceCultureName + " - " + _TaskGrp.RequiredList[0].SerialNumber.ToString();
            }
        }

        public string TaskGroupName
        {
            get { return _TaskGrp == null ? null : _TaskGrp.Name; }
        }

        public string ErrorMsg
        {
            get { return _ErrorMsg; }
            set
            {
                _ErrorMsg = value;
                NotifyPropertyChanged("ErrorMsg");
            }
        }
        /// <summary>
        /// The index is zero-based, so with 3 tasks and CurrentTaskIndex 1 the text is "2 of 3: "
        /// followed by that task's name. A negative index gives null. A finished group shows
        /// "Finished" only without an error, so a failed group keeps the step where it stopped.
        /// </summary>
        public string TaskDescription
        {
            get
            {
                if (_TaskGrp.CurrentTaskIndex < 0)
                {
                    return null;
                }
                else if (_TaskGrp.IsFinished && !_IsError)
                {
                    return "Finished";
                }

                return Convert.ToString((_TaskGrp.CurrentTaskIndex + 1)) + " of " + Convert.ToString(_TaskGrp.NumOfTasks) + ": " + _TaskGrp.GetTaskName(_TaskGrp.CurrentTaskIndex);
            }
        }

        public int Progress
        {
            get { return _TaskGrp.Progress; }
        }

        public bool IsError
        {
            get { return _IsError; }
        }

        /// <summary>
        /// The text is built from the group's current error code and ends with the code itself.
        /// </summary>
        public string ErrorText
        {
            get { return GetErrorMessage(_TaskGrp.ErrorCode); }
        }

        public bool IsPopupGuiPresent
        {
            get
            {
                return _PopupHmi == null ? false : true;
            }
        }

        /// <summary>
        /// Any positive hang time counts as hung; the error report command shows the same value.
        /// </summary>
        public bool IsTaskHung
        {
            get { return _TaskGrp.HangTime > 0 ? true : false; }
        }

        /// <summary>
        /// An Add uses the supplied popup only for the progress type; any other type is replaced by
        /// a standard unplugged notice, and the close callback is registered on whichever popup is
        /// kept. Adding only stores the popup; it is passed to the owner for display when the
        /// open-popup command runs. A remove clears it and tells the owner with a null popup.
        /// </summary>
        private void TaskGroupUpdateHmiEvent(object sender, TaskHmiUpdateEventArgs e)
        {
            if (e.Mode == TaskHmiMode.Add)
            {
                _PopupHmi = e.HmiType == TaskHmiGuiType.Progress ? e.Hmi : new StandardNotifUnplugged();
                _PopupHmi.RegisterCloseCallback(PopupRequestingClose);
            }
            else
            {
                _PopupHmi = null;
                _HmiPopupOpenCallback(_PopupHmi, TaskHmiMode.Remove);
            }

            NotifyPropertyChanged("IsPopupGuiPresent");
        }

        /// <summary>
        /// A cancel request drops the popup and cancels the group. Otherwise the popup is kept, so
        /// the open-popup command can show it again. In both cases the owner is told to stop
        /// showing it.
        /// </summary>
        private void PopupRequestingClose(bool CancelRequested)
        {
            if (CancelRequested)
            {
                _PopupHmi = null;
                _TaskGrp.Cancel();

                NotifyPropertyChanged("IsPopupGuiPresent");
            }

            _HmiPopupOpenCallback(_PopupHmi, TaskHmiMode.Remove);
        }

        private void TaskGroupUpdateEvent(object sender, TaskGroup.TaskGroupUpdateEventArgs e)
        {
            // Progress is refreshed on every update, whatever the reason.
            NotifyPropertyChanged("Progress");

            // A hang and its reset both change IsTaskHung, because it reads the group's hang time.
            if (e.Reason == TaskGroupUpdate.TaskHang)
            {
                NotifyPropertyChanged("IsTaskHung");
            }
            else if (e.Reason == TaskGroupUpdate.TaskHangReset)
            {
                NotifyPropertyChanged("IsTaskHung");
            }

            if (e.Reason == TaskGroupUpdate.NewTask)
            {
                NotifyPropertyChanged("TaskDescription");
            }
            else if (e.Reason == TaskGroupUpdate.Success || e.Reason == TaskGroupUpdate.Error)
            {
                // Success and error end the group's reporting, so both handlers are removed before
                // anything else. IsTaskHung is raised again to pick up the final hang time.
                _TaskGrp.UpdateEvent -= TaskGroupUpdateEvent;
                _TaskGrp.UpdateHmi -= TaskGroupUpdateHmiEvent;

                NotifyPropertyChanged("IsTaskHung");

                if (e.Reason == TaskGroupUpdate.Error)
                {
                    // _IsError keeps TaskDescription from showing "Finished" for a failed group,
                    // and the owner's finish callback reads it when deciding whether to
                    // auto-close.
                    _IsError = true;
                    NotifyPropertyChanged("IsError");
                    NotifyPropertyChanged("ErrorText");
                }
                else
                {
                    NotifyPropertyChanged("TaskDescription");
                }

                // Called last, so the owner sees the final IsError value.
                _FinishCallback(this);
            }
        }

        private void CmdClose()
        {
            // While the group is running, close acts as cancel; the entry is removed only by a
            // later close after the group has finished.
            if (!_TaskGrp.IsFinished)
            {
                _TaskGrp.Cancel();
            }
            else
            {
                _CloseCallback(this);
            }
        }

        private void CmdOpenPopup()
        {
            _HmiPopupOpenCallback(_PopupHmi, TaskHmiMode.Add);
        }

        /// <summary>
        /// The report shows the group's current hang time.
        /// </summary>
        private void CmdErrorReport()
        {
            GUI.Manager.ErrorReporting Report = new GUI.Manager.ErrorReporting();
            Report.ShowHang(_TaskGrp.HangTime);
        }

        /// <summary>
        /// Maps a task error code to a user message followed by the code in parentheses; NO_ERROR
        /// returns null without a code.
        /// </summary>
        private String GetErrorMessage(int ErrorCode)
        {
            String strMessage = null;

            switch (ErrorCode)
            {
                case TaskError.NO_ERROR:
                    return null;
                case TaskError.USER_CANCELED:
                    strMessage = "User canceled operation.";
                    break;

                case TaskError.GENERAL_UNKNOWN:
                    strMessage = "Unknown error.";
                    break;

                // Password Errors
                case TaskError.PASSWORD_INVALID_RESET_DEVICE:
                    strMessage = "Password Invalid. Device has been reset to factory defaults.";
                    break;

                // File Errors
                case TaskError.FILEIO_INVALID_PATH:
                    strMessage = "The path is invalid.";
                    break;

                case TaskError.FILEIO_INVALID_DIR:
                    strMessage = "The directory was not found.";
                    break;

                case TaskError.FILEIO_FILE_NOT_FOUND:
                    strMessage = "The file was not found.";
                    break;

                case TaskError.FILEIO_NOT_AUTHORIZED:
                    strMessage = "You do not have the appropriate permissions.";
                    break;

                case TaskError.FILE_IN_USE_BY_ANOTHER_PROCESS:
                    strMessage = "The file is in use by another process.";
                    break;

                case TaskError.SETTING_FILE_CORRUPT:
                    strMessage = "The .settings file is corrupt or not a .settings file.";
                    break;

                case TaskError.SETTING_NO_XML_FILE:
                    strMessage = "Error opening .settings file.";
                    break;

                case TaskError.SETTING_XML_INVALID:
                    strMessage = "The settings file format is invalid.";
                    break;

                case TaskError.SETTING_SAVE_NOT_SUCCESSFUL:
                    strMessage = "Settings did not save successfully.";
                    break;

                // DFU Errors
                case TaskError.DFU_DEVICE_FAILED_TO_ENTER_DFU_MODE:
                    strMessage = "Controller did not enter program mode. Drivers may not have installed.";
                    break;

                case TaskError.DFU_MORE_THAN_ONE_DEVICE_DETECTED:
                    strMessage = "Only one controller can be in program mode at a time.";
                    break;

                case TaskError.DFU_REBOOT_USER_CANCELLED:
                    strMessage = "User canceled operation. The controller is in program mode and needs to be rebooted to enter normal mode. Remove and reapply power.";
                    break;

                case TaskError.DFU_BOOTLOADER_VERSION_UNSUPPORTED:
                    strMessage = "The DFU Driver version is unsupported.";
                    break;

                case TaskError.DFU_ERASE_FAILED:
                    strMessage = "Failed to erase memory.";
                    break;

                case TaskError.DFU_PROGRAM_FAILED:
                    strMessage = "Failed to update firmware.";
                    break;

                case TaskError.DFU_VERIFY_FAILED:
                    strMessage = "Verification check failed.";
                    break;

                case TaskError.DFU_DID_NOT_LEAVE:
                    strMessage = "Controller did not enter normal communications mode after programming firmware.";
                    break;

                case TaskError.BOOTLOADER_INVALID:
                    strMessage = "Bootloader DFU file is corrupt.";
                    break;

                case TaskError.BOOTLOADER_DOWNLOAD_FAILED:
                    strMessage = "Bootloader failed to install.";
                    break;

                case TaskError.BOOTLOADER_FIRMWARE_REVISION_CONFLICT:
                    strMessage = "Can't determine if bootloader is required. Firmware file has no revision. Remove and reapply power.";
                    break;

                case TaskError.BOOTLOADER_FIRMWARE_MULTIPLE_FOUND:
                    strMessage = "Multiple bootloader firmware found. Firmware file has no revision. Remove and reapply power.";
                    break;

                case TaskError.BOOTLOADER_ERROR_OBTAINING_BOOTLOADER:
                    strMessage = "Error loading bootloader. Remove and apply power.";
                    break;

                // Configuration Errors
                case TaskError.SETTINGSVIEW_MEMMAP_MISMATCH:
                    strMessage = "Configuration not compatible.  Cannot update settings tab.";
                    break;

                case TaskError.SETTINGSVIEW_ENTITY_OR_HOST_NULL:
                    strMessage = "Configuration is not supported.  Cannot create the settings tab.";
                    break;

                case TaskError.DEVICE_WAIT_TIMEOUT:
                    strMessage = "No compatible devices found.";
                    break;

                case TaskError.DEVICE_MULTIPLE_DEVICES:
                    strMessage = "Multiple compatible devices found.";
                    break;

                case TaskError.DEVICE_COMMS_EXCEEDED_TRIES:
                    strMessage = "Lost communication with the controller.";
                    break;

                case TaskError.SETTINGS_SET_TIME_FAILED:
                    strMessage = "Failed to set the time.";
                    break;

                case TaskError.SETTING_SET_DATE_FAILED:
                    strMessage = "Failed to set the date.";
                    break;

                case TaskError.RESET_DEVICE_FAILED:
                    strMessage = "Failed to reset the controller.";
                    break;

                // An unlisted code gives an empty message, so the result is only the code, e.g. "
                // (57)".
                default:
                    strMessage = "";
                    break;
            }

            // Example: USER_CANCELED yields "User canceled operation. (n)", where n is that
            // constant's value.
            return strMessage + " (" + ErrorCode.ToString() + ")";
        }
    }
}
