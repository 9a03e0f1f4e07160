/*
 * Holds the state shown while a controller is rebooted into program mode, as reported through
 * UpdateStatus: how many devices are in program mode and the state of the device in normal mode.
 * Each state is exposed as its own boolean so the view can show one message per case. UpdateStatus
 * raises change notification for all six flags at once. The close and cancel buttons forward to
 * callbacks registered from outside, and each does nothing until its callback is set.
 */
using System;
using ZenteVel.GUI;
using EvlaLinConfigurator.Main.Tasks.InfoDfu;
using ZenteVel.Devices;
using ZenteVel.Package.Manifest;
using ZenteVel.GUI.TaskProgress;

namespace EvlaLinConfigurator.GUI.ViewModels.TaskGroupGui
{
    public class RebootDeviceInDfuView : ViewBase, IRebootDfuGui, IProgressUserPromptGui
    {
        private DeviceIdent _DeviceId;
        private Action _CancelCallback;
        private Action<bool> _CloseCallback;
        private Command _CClose;
        private Command _CCancel;
        private DeviceState _DeviceState;
        /// <summary>
        /// Starts as One, so before the first status update the view shows the single-device case;
        /// the device state field starts at its enum default.
        /// </summary>
        private ProgramModeDevices _DfuState = ProgramModeDevices.One;

        public RebootDeviceInDfuView()
        {
            _CClose = new Command(CmdClose, true);
            _CCancel = new Command(CmdCancel, true);
        }

        public Command CClose
        {
            get { return _CClose; }
        }

        public Command CCancel
        {
            get { return _CCancel; }
        }

        public bool NoDfuDevicesPresent
        {
            get { return _DfuState == ProgramModeDevices.None; }
        }

        public bool OneDfuDevicePresent
        {
            get { return _DfuState == ProgramModeDevices.One; }
        }

        public bool MoreThanOneDfuDevicePresent
        {
            get { return _DfuState == ProgramModeDevices.MoreThanOne; }
        }

        public bool NormalDeviceNotPresent
        {
            get { return _DeviceState == DeviceState.NotPresent; }
        }

        public bool NormalDevicePresentNotOk
        {
            get { return _DeviceState == DeviceState.Problem; }
        }

        public bool NormalDevicePresentOk
        {
            get { return _DeviceState == DeviceState.Ready; }
        }

        private void CmdClose()
        {
            if (_CloseCallback != null)
            {
                // Passes false for the cancel flag; when TaskNotification registers
                // PopupRequestingClose here, false hides the prompt without cancelling the task
                // group.
                _CloseCallback(false);
            }
        }

        private void CmdCancel()
        {
            if (_CancelCallback != null)
            {
                _CancelCallback();
            }
        }

        public void RegisterCancelCallback(Action Callback)
        {
            _CancelCallback = Callback;
        }

        /// <summary>
        /// All six flags are notified each time, since either argument can change any of them.
        /// </summary>
        public void UpdateStatus(ProgramModeDevices DfuState, DeviceState ControllerState)
        {
            _DfuState = DfuState;
            _DeviceState = ControllerState;

            NotifyPropertyChanged("NoDfuDevicesPresent");
            NotifyPropertyChanged("OneDfuDevicePresent");
            NotifyPropertyChanged("MoreThanOneDfuDevicePresent");
            NotifyPropertyChanged("NormalDeviceNotPresent");
            NotifyPropertyChanged("NormalDevicePresentNotOk");
            NotifyPropertyChanged("NormalDevicePresentOk");
        }

        public void RegisterCloseCallback(Action<bool> Callback)
        {
            _CloseCallback = Callback;
        }
    }
}
