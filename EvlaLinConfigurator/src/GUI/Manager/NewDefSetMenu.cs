/*
 * Backs a menu that opens new settings for a single checked device. When more than one device is
 * checked it shows a warning instead of the controls, and it refreshes both whenever the checked
 * set changes.
 */
using System.Collections.Generic;
using System.Windows;

using ZenteVel.Devices;
using ZenteVel.GUI;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.Main.Entity;

namespace EvlaLinConfigurator.GUI.Manager
{
    internal class NewDefSetMenu : ViewBase
    {
        // Single instance
        private static NewDefSetMenu _Singleton;
        public static NewDefSetMenu Create()
        {
            if (_Singleton == null)
            {
                _Singleton = new NewDefSetMenu();
                // Init must run after the assignment because it subscribes the new instance's
                // handler, and running it only on first creation keeps a single subscription.
                Init();
            };
            return _Singleton;
        }

        private static void Init()
        {
            GuiMng.Get.DeviceViews.Checked += _Singleton.DeviceView_Checked;
        }

        private Command _COpenNewConfig;
        private NewDefSetMenu()
        {
            _COpenNewConfig = new Command(CmdOpenNewConfig, true);
        }

        #region Public Properties
        public Command COpenNewConfig
        {
            get { return _COpenNewConfig; }
        }

        public Visibility InvalidVis
        {
            get
            {
                // E.g. two checked devices make the warning visible, while zero or one checked
                // devices collapse it.
                if (GuiMng.Get.DeviceViews.GetNumOfCheckedDevices() > 1) { return Visibility.Visible; }
                else { return Visibility.Collapsed; }
            }
        }

        public Visibility ControlVis
        {
            get
            {
                if (InvalidVis == Visibility.Visible) { return Visibility.Collapsed; }
                else { return Visibility.Visible; }
            }
        }
        #endregion

        #region Private Methods
        private void DeviceView_Checked(object sender, System.EventArgs e)
        {
            NotifyPropertyChanged("InvalidVis");
            NotifyPropertyChanged("ControlVis");
        }

        private void CmdOpenNewConfig()
        {
            // The first checked device's id supplies both its config key and the device that the
            // new settings are opened for.
            List<int> TheseDevices = GuiMng.Get.DeviceViews.GetCheckedDevices();
            ConfiguratorTasks.NewSettingsAndView(DeviceEntity.GetConfigKey(TheseDevices[0]), TheseDevices[0]);
        }
        #endregion
    }
}
