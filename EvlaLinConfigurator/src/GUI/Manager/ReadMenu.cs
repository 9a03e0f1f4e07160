using System;
using System.Collections.Generic;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.Setting;
using EvlaLinConfigurator.Main;

namespace EvlaLinConfigurator.GUI.Manager
{
    /// <summary>
    /// The read sub-menu: reads the settings of the checked controllers, each with its own
    /// configuration, and shows each in a settings tab or saves each to a settings file. One
    /// shared instance, so the choice is kept between openings.
    /// </summary>
    internal class ReadMenu : ViewBase
    {
        private static ReadMenu _Singleton;

        public static ReadMenu Create()
        {
            if (_Singleton == null)
            {
                _Singleton = new ReadMenu();
                GuiMng.Get.DeviceViews.Checked += _Singleton.DeviceView_Checked;
            }
            return _Singleton;
        }

        private Command _COk;
        /// <summary>
        /// True: show the settings in tabs; false: save them to files.
        /// </summary>
        private bool _ReadAndShow = true;

        private ReadMenu()
        {
            _COk = new Command(CmdOk, true);
        }

        public Command COk
        {
            get { return _COk; }
        }

        public bool ReadAndShowIsChecked
        {
            get { return _ReadAndShow; }
            set
            {
                // Only a true assignment acts, as in a radio group.
                if (value)
                {
                    _ReadAndShow = true;
                    NotifyPropertyChanged("ReadAndShowIsChecked");
                    NotifyPropertyChanged("ReadAndSaveIsChecked");
                }
            }
        }

        public bool ReadAndSaveIsChecked
        {
            get { return !_ReadAndShow; }
            set
            {
                if (value)
                {
                    _ReadAndShow = false;
                    NotifyPropertyChanged("ReadAndShowIsChecked");
                    NotifyPropertyChanged("ReadAndSaveIsChecked");
                }
            }
        }

        /// <summary>
        /// Where the read settings are saved: one file per checked controller.
        /// </summary>
        public FileSavePickerView SaveToFileContent
        {
            get { return FileSavePickerView.Create(Settings.GetExtension(), GuiMng.Get.DeviceViews.GetNumOfCheckedDevices()); }
        }

        private void DeviceView_Checked(object sender, EventArgs e)
        {
            NotifyPropertyChanged("SaveToFileContent");
        }

        private void CmdOk()
        {
            List<DeviceIdent> Devices = GuiMng.Get.DeviceViews.GetCheckedDeviceIdents();
            if (Devices == null || Devices.Count == 0)
            {
                return;
            }
            // A null configuration reads each controller with its own configuration.
            if (_ReadAndShow)
            {
                ConfiguratorTasks.ReadSettingsAndView(null, Devices);
            }
            else
            {
                // The picker's file count follows the checked controllers, one file for each.
                FileSavePickerView.Create(Settings.GetExtension(), Devices.Count);
                ConfiguratorTasks.ReadSettingsAndSaveToFile(null, Devices);
            }
        }
    }
}
