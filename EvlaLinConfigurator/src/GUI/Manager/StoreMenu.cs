using System;
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.Devices;
using ZenteVel.DFU;
using ZenteVel.GUI;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using EvlaLinConfigurator.GUI.ViewModels.Common;
using EvlaLinConfigurator.GUI.ViewModels.TaskGroupGui;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.GUI.Manager
{
    /// <summary>
    /// The store sub-menu: writes a settings file, or an image file (settings sets with
    /// firmware), into the checked controllers. A file with firmware goes to one controller at a
    /// time: the one its firmware is for, or one that may be converted to it. One shared instance.
    /// </summary>
    internal class StoreMenu : ViewBase
    {
        private static StoreMenu _Singleton;

        public static StoreMenu Create()
        {
            if (_Singleton == null)
            {
                _Singleton = new StoreMenu();
                GuiMng.Get.DeviceViews.Checked += _Singleton.DeviceView_Checked;
            }
            return _Singleton;
        }

        private Command _CBrowse;
        private Command _COk;
        private string _FilePath;
        private SettingsPackageIo _Package;
        private PackFirmwareInfo _Firmware;
        private bool _FirmwareDamaged;
        private string _ConfigKey;

        private StoreMenu()
        {
            _CBrowse = new Command(CmdBrowse, true);
            _COk = new Command(CmdOk, false);
        }

        public Command CBrowse
        {
            get { return _CBrowse; }
        }

        public Command COk
        {
            get { return _COk; }
        }

        public string UserFileName
        {
            get { return _FilePath; }
        }

        /// <summary>
        /// Null until a file is picked; then why it cannot be stored, or that it can.
        /// </summary>
        public string FileValidMsg
        {
            get
            {
                if (_FilePath == null)
                {
                    return null;
                }
                return CheckFile() ?? "File is valid.";
            }
        }

        private void DeviceView_Checked(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            _COk.CanExecute = _FilePath != null && CheckFile() == null;
            NotifyPropertyChanged("UserFileName");
            NotifyPropertyChanged("FileValidMsg");
        }

        private void CmdBrowse()
        {
            ZenteVel.Culture.ICultureSource Culture = CultureMng.Get().Factory().GetCulture();
            OpenFileDialog Dialog = new OpenFileDialog(Settings.GetExtension(),
                Culture.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterSettingsName") + "|*." + Settings.GetExtension()
                + "|" + Culture.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterImageName") + "|*.image"
                + "|" + Culture.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterAllName") + "|*.*");
            string Path = Dialog.Open();
            // Cancelled: the previous file is kept.
            if (Path == null)
            {
                return;
            }
            _FilePath = Path;
            _Package = new SettingsPackageIo(Path);
            Settings MainSettings = _Package.GetMainSettings();
            _ConfigKey = MainSettings == null ? null : ((ConfigXmlInfo)MainSettings.GetInfo).Key;
            _Firmware = MainSettings == null ? default(PackFirmwareInfo) : _Package.GetFirmwareInfo();
            _FirmwareDamaged = false;
            if (_Firmware._IsValid)
            {
                // Refused as the program menu refuses a damaged .dfu file.
                using (DfuFile Image = new DfuFile(_Package.GetFirmware()))
                {
                    Image.Init();
                    _FirmwareDamaged = !Image.IsDfuFileValid();
                }
            }
            Refresh();
        }

        /// <summary>
        /// Null when the file can be stored into the checked controllers, else the reason.
        /// </summary>
        private string CheckFile()
        {
            if (_ConfigKey == null)
            {
                return "File is not a valid settings file.  Select another file.";
            }
            if (_FirmwareDamaged)
            {
                return "The file's firmware is damaged.  Select another file.";
            }
            List<DeviceIdent> Devices = GuiMng.Get.DeviceViews.GetCheckedDeviceIdents();
            if (Devices == null || Devices.Count == 0)
            {
                return "No controller is selected.";
            }
            if (_Firmware._IsValid && Devices.Count > 1)
            {
                return "A file with firmware is stored into one controller at a time.";
            }
            foreach (DeviceIdent Device in Devices)
            {
                if (TargetDeviceKey(Device) == null)
                {
                    return "The file is not for the selected controller.";
                }
            }
            return null;
        }

        /// <summary>
        /// The device key the controller has once the file is stored, or null when the file does
        /// not fit it: without firmware the file's configuration must list the controller; with
        /// firmware the controller must be the firmware's device or be allowed to convert to it.
        /// </summary>
        private string TargetDeviceKey(DeviceIdent Device)
        {
            if (!_Firmware._IsValid)
            {
                ConfigManifestDef Config = ConfigManifestMng.Get().GetConfig(_ConfigKey);
                return Config != null && Config.DeviceSupported(Device.Key) ? Device.Key : null;
            }
            DeviceManifestDef Target = ConfigManifestMng.Get().GetDevice(_Firmware._Vid, _Firmware._Pid);
            if (Target == null)
            {
                return null;
            }
            if (Target.Key == Device.Key || DeviceMng.Create(Device.Key).AllowedToConvertDevice(Target.Key))
            {
                return Target.Key;
            }
            return null;
        }

        private void CmdOk()
        {
            if (CheckFile() != null)
            {
                Refresh();
                return;
            }
            List<Settings> Sets = _Package.GetAllSettingsOc();
            foreach (DeviceIdent Device in GuiMng.Get.DeviceViews.GetCheckedDeviceIdents())
            {
                // A conversion keeps the serial number and takes the firmware's device key.
                string AfterKey = TargetDeviceKey(Device);
                DeviceIdent After = AfterKey == Device.Key ? Device : new DeviceIdent(AfterKey, Device.SerialNumber);
                DfuFile Image = null;
                if (_Firmware._IsValid)
                {
                    Image = new DfuFile(_Package.GetFirmware());
                    Image.Init();
                }
                TaskGroup Group = ConfiguratorTasks.ProgramAndWriteSettings(Device,
                    DeviceEntity.GetDeviceEntity(Device).FirmwareFwVersion, After, Image, Sets, new RebootDeviceInDfuView());
                if (Image != null)
                {
                    Group.Finished += (Sender, Args) => Image.Dispose();
                }
                Group.Start();
            }
        }
    }
}
