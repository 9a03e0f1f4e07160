using System;
using System.ComponentModel;
using System.Windows;

using ZenteVel.Logging;
using ZenteVel.Devices;
using ZenteVel.GUI;
using EvlaLinConfigurator.Main.Entity;

namespace EvlaLinConfigurator.GUI.Manager
{
    /// <summary>
    /// Main view of each device, including its checkbox.
    /// </summary>
    public class DeviceView : ViewBase, IDisposable
    {
        /// <summary>
        /// Milliseconds a device may stay not-ready before its view reports it as permanently
        /// Offline rather than TempOffline.
        /// </summary>
        const int OFFLINE_WAIT_PERIOD = 5000;

        // Events ----------------------------------------------------
        // Checked 
        public event EventHandler Checked;
        /// <summary>
        /// Raised when the checkbox setter runs, even if the value did not change, so listeners
        /// recount the selection each time.
        /// </summary>
        private void OnDeviceCheckedUpdate()
        {
            if (Checked != null) { Checked(this, EventArgs.Empty); };
        }

        /// <summary>
        /// View Update.
        /// For managing when device is inconsistent.
        /// i.e. for when the device is disconnected temporarily.
        /// Therefore the offline indicator does not flash on/off continuously.
        /// </summary>
        public delegate void DeviceViewUpdateHandler(object sender, DeviceViewUpdateEventArgs e);
        public event DeviceViewUpdateHandler Update;
        /// <summary>
        /// The sender passed to handlers is the given view, and the status is the view-level state,
        /// not the device's own DeviceStatus.
        /// </summary>
        private void OnDeviceViewUpdate(DeviceView View, int DeviceId, DeviceViewStatus DeviceStatus)
        {
            if (Update != null) { Update(View, new DeviceViewUpdateEventArgs(DeviceId, DeviceStatus)); };
        }

        /// <summary>
        /// Event Arguments for the Connection Update Event.
        /// </summary>
        public class DeviceViewUpdateEventArgs : EventArgs
        {
            // Class members ---------------------------
            private int _DeviceId;
            private DeviceViewStatus _Status;

            //The constructor
            public DeviceViewUpdateEventArgs(int DeviceId, DeviceViewStatus Status)
            {
                _DeviceId = DeviceId;
                _Status = Status;
            }

            public int DeviceId
            {
                get { return _DeviceId; }
            }

            public DeviceViewStatus Status
            {
                get { return _Status; }
            }
        }
        public enum DeviceViewStatus
        {
            /// <summary>
            /// Device present and view added.
            /// </summary>
            Added = 0,
            /// <summary>
            /// Device has been REMOVED and view is removed.
            /// </summary>
            Removed,
            /// <summary>
            /// Device is now online.
            /// </summary>
            Online,
            /// <summary>
            /// Device is offline but may come back.
            /// </summary>
            TempOffline,
            /// <summary>
            /// Device is permanently offline.
            /// </summary>
            Offline,
        }

        //Data Members ----------------------------------------------
        System.Timers.Timer _Tmr_DeviceConfirmOffline = new System.Timers.Timer(OFFLINE_WAIT_PERIOD);
        private DeviceEntity _DeviceEntityObj;

        private Command _CmdRemoveController;

        private bool _IsDisposed = false;

        /// <summary>
        /// Whether the view of the device can have its visibility in the UI changed.
        /// e.g. for when a configuration session is open.
        /// </summary>
        private DeviceSelectionStates _DeviceSelAllowed = DeviceSelectionStates.Ready;

        //Methods ---------------------------------------------------

        public DeviceView(DeviceEntity de)
        {
            if (de == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "DeviceView>DeviceView. Argument is null.");
                // The view reads the entity on every binding, so it cannot exist without one.
                throw new ArgumentNullException("de", "Cannot be null.");
            }
            _DeviceEntityObj = de;

            // The second argument enables the command from the start; removal is always available
            // while the view exists.
            _CmdRemoveController = new Command(CmdRemoveController_Handler, true);

            //Start listening for device list changes.
            DeviceEntity.DeviceListUpdate += new DeviceEntity.DeviceListUpdateHandler(DeviceListChanged);

            // The offline timer only runs after a not-ready update arrives; it is armed in
            // DeviceListChanged.
            _Tmr_DeviceConfirmOffline.Enabled = false;
            _Tmr_DeviceConfirmOffline.Elapsed += new System.Timers.ElapsedEventHandler(_Tmr_DeviceConfirmOffline_Elapsed);

            //Let the device views manager know we have been created;
            OnDeviceViewUpdate(this, de.DeviceId, DeviceViewStatus.Added);
        }

        private void _Tmr_DeviceConfirmOffline_Elapsed(object source, System.Timers.ElapsedEventArgs e)
        {
            // One-shot: each not-ready update re-arms the timer, so Offline is reported once per
            // quiet period.
            _Tmr_DeviceConfirmOffline.Enabled = false;
            if (!_IsDisposed)
            {
                // The device may have recovered during the wait; only a device still not Ready is
                // escalated to Offline.
                if (_DeviceEntityObj.Status != DeviceStatus.Ready)
                {
                    OnDeviceViewUpdate(this, _DeviceEntityObj.DeviceId, DeviceViewStatus.Offline); 
                };
            }
        }

        /// <summary>
        /// Called when the Device List within the DeviceEntity has changed.
        /// </summary>
        private void DeviceListChanged(string sender, DeviceEntity.DeviceListUpdateEventArgs e)
        {
            //Ignore all device changes which aren't for this device.
            if (e.DeviceId != _DeviceEntityObj.DeviceId) { return; }

            //The communication counters don't have a new object passes as an argument, so only
            //update the object if one has been passed.
            if(e.DeviceEnt != null){
                // Replaces the held entity so every property below reads the latest state for this
                // DeviceId.
                _DeviceEntityObj = e.DeviceEnt;
            }

            if (e.Status == DeviceEntity.DeviceListStatus.Removed)
            {
                if (!_IsDisposed)
                {
                    // Removed is raised before Dispose, because Dispose clears the Update handlers
                    // and would silence it.
                    OnDeviceViewUpdate(this, e.DeviceId, DeviceViewStatus.Removed);
                    Dispose();
                }
            }
            else if (_DeviceEntityObj.Status != DeviceStatus.Ready)
            {
                // TempOffline is shown at once, and Offline follows only if the device is still
                // not Ready after the wait, so a brief disconnect does not flash the offline
                // indicator.
                OnDeviceViewUpdate(this, e.DeviceId, DeviceViewStatus.TempOffline);
                // Elapsed would otherwise fire on a thread-pool thread; marshalling it to the
                // current dispatcher keeps the Update handlers on the UI thread.
                _Tmr_DeviceConfirmOffline.SynchronizingObject =
                    new GUI.Support.DispatcherSynchronizingObject(System.Windows.Threading.Dispatcher.CurrentDispatcher);
                _Tmr_DeviceConfirmOffline.Enabled = true;
            }
            else
            {
                OnDeviceViewUpdate(this, e.DeviceId, DeviceViewStatus.Online);
            }

            //Update bindings.
            //Launch
            NotifyPropertyChanged("ViewVisiblility");
            //Status indicator
            NotifyPropertyChanged("ShowRedX");
            // All four indicator properties are raised together, because exactly one of them is
            // Visible for any status.
            NotifyPropertyChanged("ShowRed");
            NotifyPropertyChanged("ShowAmber");
            NotifyPropertyChanged("ShowGreen");
            //Text
            NotifyPropertyChanged("ControllerName");
            NotifyPropertyChanged("FirmwareVersion");
            NotifyPropertyChanged("HardwareVersion");
            NotifyPropertyChanged("SerialNumber");
            NotifyPropertyChanged("ConfigName");
            NotifyPropertyChanged("ConfigVersionName");
            NotifyPropertyChanged("MemMapName");
            NotifyPropertyChanged("MemMapVersionName");
            NotifyPropertyChanged("CheckboxVisibility");
            NotifyPropertyChanged("FirmwareNotSupportedWarning");
            NotifyPropertyChanged("CommsProblem");
        }


        /// <summary>
        /// Decides whether the device indicator should be visible using parameter string.
        /// </summary>
        private Visibility DetermineDeviceState(string UiIndicator)
        {
            // A disposed view has no entity, so it shows only the red square, the same as a
            // removed device.
            if (_IsDisposed)
            {
                if (UiIndicator == "RedSquare") { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }
            //Check for offline.
            if (_DeviceEntityObj.Status == DeviceStatus.Removed ||
                _DeviceEntityObj.Status == DeviceStatus.NoDriver ||
                _DeviceEntityObj.Status == DeviceStatus.Unknown)
            {
                if (UiIndicator == "RedSquare")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            //Check for driver Problem
            if (_DeviceEntityObj.Status == DeviceStatus.DriverProblem)
            {
                if (UiIndicator == "RedCircle")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
            //Check for A Problem
            if (_DeviceEntityObj.Status == DeviceStatus.DeviceProblem ||
                _DeviceEntityObj.Status == DeviceStatus.NoComms ||
                _DeviceEntityObj.Status == DeviceStatus.NoConfig)
            {
                if (UiIndicator == "YellowCircle")
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }

            //Check for all ok
            if (UiIndicator == "GreenCircle")
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Called when "Remove Controller" is clicked in the UI
        /// </summary>
        private void CmdRemoveController_Handler()
        {
            this.Close();
        }

        private bool IsDeviceSelectionAllowed(DeviceStatus Status)
        {
            // Selection needs both the device status and the matching flag in _DeviceSelAllowed;
            // any other status is never selectable.
            if (Status == DeviceStatus.Ready && _DeviceSelAllowed.HasFlag(DeviceSelectionStates.Ready))
            {
                return true;
            }
            if (Status == DeviceStatus.NoConfig && _DeviceSelAllowed.HasFlag(DeviceSelectionStates.NoConfig))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Close the use of the device.
        /// Necessary until DeviceIO::Device is closed properly, which requires it to be made disposable.
        /// </summary>
        internal void Close()
        {
            // Closing goes through the entity, and the view stays alive until a Removed update
            // disposes it.
            _DeviceEntityObj.Close();
        }

        #region Destructors.
        /// <summary>
        /// For debugging.
        /// </summary>
        public override string ToString()
        {
            string depiction = "DeviceView";
            if (_IsDisposed) { return depiction + " {Disposed}"; }
            // Guards against a missing ident so that logging or debugging output cannot throw.
            if (_DeviceEntityObj == null || _DeviceEntityObj.DeviceIdent == null)
            {
                return depiction + " {Invalid}";
            }
            else
            {
                return (depiction + " {" + _DeviceEntityObj.DeviceIdent.ToString() + "}");
            }
        }

        /// <summary>
        /// Whether this object has been disposed.
        /// Used by the device views manager to prune its unneeded lists.
        /// </summary>
        public bool IsDisposed { get { return _IsDisposed; } }
        #endregion

        // These methods are called externally so should be public.
        //
        #region Public Properties
        //===============================================================
        public Visibility ShowRedX { get { return DetermineDeviceState("RedSquare"); } }
        public Visibility ShowRed { get { return DetermineDeviceState("RedCircle"); } }
        public Visibility ShowAmber { get { return DetermineDeviceState("YellowCircle"); } }
        public Visibility ShowGreen { get { return DetermineDeviceState("GreenCircle"); } }
        //===============================================================

        /// <summary>
        /// Returns a reference to the driver object.
        /// Used for communications.
        /// </summary>
        public DeviceEntity DriverObj
        {
            get {
                // Callers get null once disposed and must check for it before communicating.
                if (_IsDisposed) { return null; }
                return _DeviceEntityObj;
            }
        }

        /// <summary>
        /// Returns the name of the device which this contains.
        /// </summary>
        public string ControllerName
        {
            get
            {
                if (_IsDisposed) { return null; }
                if (_DeviceEntityObj.DisplayName == null) { return "Unknown Controller"; }
                else
                {
                    return _DeviceEntityObj.DisplayName;
                };
            }
        }

        public bool CommsProblem
        {
            get {
                if (_IsDisposed) { return false; }
                if (_DeviceEntityObj.Status == DeviceStatus.NoComms) { return true; }
                else { return false; }            
            }
        }

        public bool FirmwareNotSupportedWarning
        {
            get {
                if (_IsDisposed) { return false; }
                if (_DeviceEntityObj.Status == DeviceStatus.NoConfig) { return true; }
                else { return false; };
            }
        }
        public string FirmwareVersion
        {
            get
            {
                if (_IsDisposed) { return null; }
                return _DeviceEntityObj.FirmwareVersion;
            }
        }
        public string HardwareVersion
        {
            get
            {
                if (_IsDisposed) { return null; }
                else { return _DeviceEntityObj.HardwareVersion; }
            }
        }
        public string SerialNumber
        {
            get
            {
                if (_IsDisposed) { return null; }
                else { return _DeviceEntityObj.SerialNumber; }
            }
        }

        public string ConfigName
        {
            get
            {
                if (_IsDisposed) { return null; }
                else { return _DeviceEntityObj.ConfigDisplayName; }
            }
        }

        public string ConfigVersionName
        {
            get
            {
                if (_IsDisposed) { return null; }
                else { return _DeviceEntityObj.ConfigVersionName; }
            }
        }

        public string MemMapName
        {
            get
            {
                if (_IsDisposed) { return null; }
                else { return _DeviceEntityObj.MemMapName; }
            }
        }

        public string MemMapVersionName
        {
            get
            {
                if (_IsDisposed) { return null; }
                else { return _DeviceEntityObj.MemMapVersionName; }
            }
        }

        public Visibility ViewVisiblility
        {
            get {
                // A device in DFU mode keeps its view but hides it.
                if (_IsDisposed) { return Visibility.Collapsed; }
                //Disable device view controls when in DFU mode.
                if (_DeviceEntityObj.Status == DeviceStatus.InDfuMode)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible; 
                }
            }
        }

        public DeviceSelectionStates DeviceSelAllowed
        {
            get
            {
                return _DeviceSelAllowed;
            }
            set
            {
                // The checkbox is re-evaluated only on a real change of the allowed states.
                if (_DeviceSelAllowed != value)
                {
                    _DeviceSelAllowed = value;
                    NotifyPropertyChanged("CheckboxVisibility");
                }
            }
        }

        public Visibility CheckboxVisibility
        {
            get
            {
                // Hidden rather than Collapsed, so the row keeps its layout when the checkbox
                // cannot be used.
                if (_IsDisposed) { return Visibility.Hidden; }

                if(IsDeviceSelectionAllowed(_DeviceEntityObj.Status))
                {
                    return Visibility.Visible;
                }
                else { return Visibility.Hidden; };
            }
        }

        private bool _CheckBoxChecked = false;
        public bool CheckBoxChecked
        {
            get
            {
                return _CheckBoxChecked;
            }
            set
            {
                // No equality check: setting the same value still notifies and raises Checked.
                _CheckBoxChecked = value;
                NotifyPropertyChanged("CheckBoxChecked");
                OnDeviceCheckedUpdate();
            }
        }
        //==================================

        //Commands
        public Command CmdRemoveController
        {
            get { return _CmdRemoveController; }
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Repeat calls do nothing, so the Removed path and external callers can both dispose.
            if (_IsDisposed) { return; };
            Log.Logger.LogEvent(LogEventType.Lifetime, 0, "DeviceView>Dispose. {0}", this.ToString());

            if (_Tmr_DeviceConfirmOffline.Enabled)
            {
                _Tmr_DeviceConfirmOffline.Stop();
            };
            _Tmr_DeviceConfirmOffline.Elapsed -= _Tmr_DeviceConfirmOffline_Elapsed;
            // Clearing Update drops every subscriber, so no Offline or other status is reported
            // after disposal, even if the timer is already mid-callback.
            Update = null;

            if (_DeviceEntityObj != null)
            {
                _DeviceEntityObj = null;
            }

            //Stop listening for device list changes.
            DeviceEntity.DeviceListUpdate -= DeviceListChanged;
            
            // Set last; every getter falls back to its disposed default once this is true, since
            // the entity is already null.
            _IsDisposed = true;
        }
        #endregion
    }
}
