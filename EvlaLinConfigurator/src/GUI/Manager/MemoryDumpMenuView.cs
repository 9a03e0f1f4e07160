/*
 * Backs a memory dump menu that either reads each checked device's memory into a hex dump or
 * writes a chosen dump file back to the checked devices. One boolean flag selects the mode and is
 * exposed as two mutually exclusive properties. The option commands and the file picker rerun
 * validation and set whether the OK command can execute. OK then starts the matching configurator
 * task, using the devices that are checked at that moment.
 */
using System.Windows;

using ZenteVel.GUI;
using EvlaLinConfigurator.GUI.ViewModels.Common;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.UiCore;

namespace EvlaLinConfigurator.GUI.Manager
{
    public class MemoryDumpMenuView : ViewBase
    {
        // Single instance
        private static MemoryDumpMenuView _Singleton;
        /// <summary>
        /// Returns the one shared instance and creates it on the first call; the public constructor
        /// still allows separate instances.
        /// </summary>
        public static MemoryDumpMenuView Create()
        {
            if (_Singleton == null)
            {
                _Singleton = new MemoryDumpMenuView();
            };
            return _Singleton;
        }

        private Command _CCreateMemoryDump, _CStoreMemoryDump, _CStoreMemFileLocation, _COk;
        /// <summary>
        /// True selects reading from devices and false selects storing a file to them; the menu
        /// starts in read mode.
        /// </summary>
        private bool _ReadMemory = true;
        private string _MemDumpSrcPath;

        /// <summary>
        /// ctor is public for child classes.
        /// </summary>
        public MemoryDumpMenuView()
        {
            _CCreateMemoryDump = new Command(CmdCreateMemoryDump, true);
            _CStoreMemoryDump = new Command(CmdStoreMemoryDump, true);
            _CStoreMemFileLocation = new Command(CmdStoreMemFileLocation, true);
            _COk = new Command(CmdOk, true);
        }

        #region Public Properties
        public Command CCreateMemoryDump
        {
            get { return _CCreateMemoryDump; }
        }
        public Command CStoreMemoryDump
        {
            get { return _CStoreMemoryDump; }
        }
        public Command CStoreMemFileLocation
        {
            get { return _CStoreMemFileLocation; }
        }
        public Command COk
        {
            get { return _COk; }
        }
        public FileSavePickerView SaveToFileContent
        {
            // A new picker is built on each read, sized by the number of devices checked at that
            // moment.
            get { return FileSavePickerView.Create("dump", GuiMng.Get.DeviceViews.GetNumOfCheckedDevices()); }
        }

        public bool AreReadingMemory
        {
            get
            {
                if (_ReadMemory == true) { return true; }
                else { return false; }
            }
            set
            {
                // Setting false is ignored, so only choosing an option changes the mode; both
                // properties are notified because each is the inverse of the other.
                if (value == true)
                {
                    _ReadMemory = true;
                    NotifyPropertyChanged("AreReadingMemory");
                    NotifyPropertyChanged("AreStoringMemory");
                }
            }
        }

        public bool AreStoringMemory
        {
            get
            {
                if (_ReadMemory == false) { return true; }
                else { return false; }
            }
            set
            {
                if (value == true)
                {
                    _ReadMemory = false;
                    NotifyPropertyChanged("AreReadingMemory");
                    NotifyPropertyChanged("AreStoringMemory");
                }
            }
        }

        public bool CanStoreMemoryPermission
        {
            get { 
                return false;
            }
        }

        public string StoreSourcePath { get { return _MemDumpSrcPath; } }
        #endregion

        #region Public and Private Methods
        private void CmdCreateMemoryDump()
        {
            // Reading needs no input, so OK is enabled whenever the read option is chosen.
            if (ValidateForRead() == true)
            {
                _COk.CanExecute = true;
            }
            else
            {
                _COk.CanExecute = false;
            }
        }

        private void CmdStoreMemoryDump()
        {
            // Storing needs a source file, so OK stays disabled until a path has been picked.
            if (ValidateForStore() == true)
            {
                _COk.CanExecute = true;
            }
            else
            {
                _COk.CanExecute = false;
            }
        }

        private void CmdStoreMemFileLocation()
        {
            //Determine the user name for the "all" file filter.
            string alltext = EvlaLinConfigurator.UiCore.ConfigMng.CultureMng.Get().Factory().GetCulture()
                .GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterAllName");

            EvlaLinConfigurator.GUI.ViewModels.Common.OpenFileDialog dialog = 
                new EvlaLinConfigurator.GUI.ViewModels.Common.OpenFileDialog(".dump", 
                    "Memory Dump File|*.dump|" + alltext + "|*.*");
            // Null means the dialog gave no file, and the previous path and OK state are left
            // unchanged.
            string result = dialog.Open();

            if (result != null)
            {
                _MemDumpSrcPath = result;
                NotifyPropertyChanged("StoreSourcePath");
                if (ValidateForStore() == true)
                {
                    _COk.CanExecute = true;
                }
                else
                {
                    _COk.CanExecute = false;
                }
            }
        }

        private void CmdOk()
        {
            // Reading or storing uses the checked devices at the moment OK is pressed, not when
            // the option was chosen.
            var checkedDevices = GuiMng.Get.DeviceViews.GetCheckedDeviceIdents();
            // When no devices are checked, nothing is started.
            if (checkedDevices == null)
                return;
            if (_ReadMemory == true)
            {
                ConfiguratorTasks.ReadAllEepromAndConvertToHex(checkedDevices);
            }
            else
            {
                // Uses whatever path was picked last; in store mode OK stays disabled while that
                // path is still null.
                ConfiguratorTasks.ReadHexFileAndStore(
                    checkedDevices,
                    new EvlaLinConfigurator.Library.IO.FileIO(_MemDumpSrcPath));
            }
        }

        private bool ValidateForRead()
        {
            return true;
        }

        private bool ValidateForStore()
        {
            if (_MemDumpSrcPath == null) { return false; }

            return true;
        }
        #endregion
    }
}
