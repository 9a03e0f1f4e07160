/*
 * Backs the popup for linking the current entity to a device by listing ready devices that the
 * host's configuration accepts. A device qualifies when its key equals one of the configuration's
 * device keys and its memory-map version is supported. The list is built once in the constructor
 * and keyed by display text. OK reports `(1, selected id)` and cancel reports `(0, 0)` through the
 * callback, and both then close the tool window.
 */
using System;
using System.Collections.Generic;

using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.GUI.Manager;
using ZenteVel.ConfigMng;
using ZenteVel.GUI;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.GUI.ViewModels.SettingsTab
{
    /// <summary>
    /// This view-model provides the content for the linking device popup view.
    /// This window contains a list of compatible devices to select to link to.
    /// The window contains an Ok and a Cancel button. The select device button
    /// is only enabled when there are compatible devices to select.
    /// 
    /// </summary>
    internal class LinkToDeviceView : ViewBase
    {
        EntityView _View;
        EvlaLinConfigurator.UiCore.ConfigMng.ConfigUiHost _Host;
        /// <summary>
        /// Maps display text ("name - serial", plus " (Linked)" when already linked) to device id.
        /// It is filled once at construction and not refreshed.
        /// </summary>
        Dictionary<string, int> _CompatibleDevices;

        int _SelectedDeviceId;

        Command _Cok;
        Command _Ccancel;
        /// <summary>
        /// The first argument is 1 for OK and 0 for cancel; the second is the chosen device id, or
        /// 0 on cancel.
        /// </summary>
        Action<int,int> _Callback;

        public LinkToDeviceView(EntityView View, EvlaLinConfigurator.UiCore.ConfigMng.ConfigUiHost Host, Action<int, int> Callback)
        {
            _View = View;
            _Host = Host;
            // `_Host` must be assigned before this call, since building the list reads
            // `_Host.ConfigInfo`.
            _CompatibleDevices = GetCompatibleDevices();
            _Callback = Callback;

            _Cok = new Command(CmdCok, true);
            _Ccancel = new Command(CmdCcancel, true);
        }

        public Dictionary<string, int> DeviceList { get { return _CompatibleDevices; } }

        public bool AreDevicesAvailable {
            get
            {
                if (_CompatibleDevices == null)
                {
                    return false;
                }
                return true;
            }
        }

        public int SelectedDeviceId {
            get { return _SelectedDeviceId; }
            set
            {
                _SelectedDeviceId = value;
                // Raises only `IsSelectionValid`, so the OK button's binding re-checks the new id.
                NotifyPropertyChanged("IsSelectionValid");
            }
        }

        public Command Cok { get { return _Cok; } }
        public Command Ccancel { get { return _Ccancel; } }

        public bool IsSelectionValid
        {
            get {
                // Ids above zero count as a selection; the default 0 means nothing is chosen.
                if (_SelectedDeviceId > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsAtLeastOneCompatibleDevice
        {
            get {
                if (_CompatibleDevices.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        void CmdCok()
        {
            _Callback(1, _SelectedDeviceId);
            _View.CloseToolWindow();
        }

        void CmdCcancel()
        {
            _Callback(0, 0);
            _View.CloseToolWindow();
        }

        Dictionary<string, int> GetCompatibleDevices()
        {
            ConfigXmlInfo Info = _Host.ConfigInfo;

            List<DeviceEntity> Devices = GuiMng.Get.DeviceViews.GetInfoOnReadyDevices();

            Dictionary<string, int> Compatible = new Dictionary<string, int>();
            foreach (DeviceEntity Device in Devices)
            {
                foreach (string key in Info.DeviceKeys)
                {
                    // Each configured key is compared in turn, so a device is added at most once
                    // per matching key.
                    if (Device.DeviceInfo.Key == key && Info.SupportsMemMapVersion(Device.DeviceInfo.MemoryMapVersion))
                    {
                        string Name = Device.DisplayName + " - " + Device.SerialNumber;
                        if (EntityView.GetLinkedView(Device.DeviceId) != null)
                        {
                            Name = Name + " (Linked)";
                        }
                        // Entries with the same display text collapse into one, keeping the first
                        // device's id.
                        if (!Compatible.ContainsKey(Name))
                        {
                            Compatible.Add(Name, Device.DeviceId);
                        }
                    }
                }
            }
            return Compatible;
        }

    }
}
