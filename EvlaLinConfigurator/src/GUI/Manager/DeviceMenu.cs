/*
 * Acts as the binding source for the device menu: a singleton whose Create call also sets the
 * given Border's DataContext. One string field records the selected main-menu option; each
 * IsSelected property compares against it, and a setter that is given true switches the field and
 * notifies that property and SubMenuContent. Reading SubMenuContent calls MainOptionEvent, which
 * sets the allowed selection states on the shared device collection and returns the submenu view,
 * or a no-devices view when nothing is checked. Update and Checked events from that collection
 * trigger property notifications and pass the checked count on to FileSavePickerView.
 */
using System;
using IxriLix;
using ZenteVel.GUI;
using System.Windows;
using System.Windows.Media;
using System.Windows.Forms;
using System.IO;
using ZenteVel.Logging;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.Main;
using System.Windows.Controls;
using SystemDrawing = System.Drawing;
using ZenteVel.Devices;


namespace EvlaLinConfigurator.GUI.Manager
{
    // Class that handles devices like adding/removing, selecting, and connection navigation

    class DeviceMenu : ZenteVel.GUI.ViewBase
    {
        /// <summary>
        /// Built once by the first Create call and reused afterwards.
        /// </summary>
        static DeviceMenu _singleton;
        /// <summary>
        /// The Border from the most recent Create call.
        /// </summary>
        static Border _DevicesMenu;

        /// <summary>
        /// Repeated calls keep the same instance but bind it to the newly passed Border.
        /// </summary>
        public static DeviceMenu Create(Border DevicesMenu)
        {
            if (_singleton == null)
                _singleton = new DeviceMenu();
            _DevicesMenu = DevicesMenu;
            _DevicesMenu.DataContext = _singleton;
            return _singleton;
        }

        /// <summary>
        /// Null until Create has run.
        /// </summary>
        public static DeviceMenu Get()
        {
            return _singleton;
        }


   
        /// <summary>
        /// Holds the name of the selected option's property, so the seven IsSelected properties are
        /// all derived from this one field; the read option is selected at start.
        /// </summary>
        string _MainOptionSelected = "ReadMainBooleanIsSelected"; // Default main menu

        /// <summary>
        /// GuiMng.Get.DeviceViews must exist at construction; the handlers stay attached to that
        /// particular collection instance.
        /// </summary>
        public DeviceMenu()
        {
            GuiMng.Get.DeviceViews.Update += DeviceViewUpdate;
            GuiMng.Get.DeviceViews.Checked += DeviceCheckedUpdate;
        }

        /// <summary>
        /// Counts through DeviceListViewModel, which builds a new collection from the device list
        /// on every read.
        /// </summary>
        public bool MainMenuIsEnabled
        {

            get
            {
                if (DeviceListViewModel.Count == 0)
                    return false;
                return true;
            }
        }

        /* 
         * Each submenu in the main menu. only could 
         * be selected at one time, thus the if statement.
         */

        public bool OpenMainButtonIsSelected
        {
            get { if (_MainOptionSelected == "OpenMainButtonIsSelected") return true;
                return false; }
            // A false value is ignored; an option is deselected only by selecting another one.
            set { if (value && _MainOptionSelected != "OpenMainButtonIsSelected")
                    { _MainOptionSelected = "OpenMainButtonIsSelected";
                    NotifyPropertyChanged("OpenMainButtonIsSelected");
                    NotifyPropertyChanged("SubMenuContent"); } }
        }

        public bool ReadMainBooleanIsSelected
        {
            get { if (_MainOptionSelected == "ReadMainBooleanIsSelected") return true;
            return false; }
            set { if (value && _MainOptionSelected != "ReadMainBooleanIsSelected")
                { _MainOptionSelected = "ReadMainBooleanIsSelected";
                NotifyPropertyChanged("ReadMainBooleanIsSelected");
                NotifyPropertyChanged("SubMenuContent"); } }
        }


        public bool StoreMainBooleanIsSelected
        {
            get
            {
                if (_MainOptionSelected == "StoreMainBooleanIsSelected")
                    return true;
                return false;
            }
            set
            {
                if (value && _MainOptionSelected != "StoreMainBooleanIsSelected")
                {
                    _MainOptionSelected = "StoreMainBooleanIsSelected";
                    NotifyPropertyChanged("StoreMainBooleanIsSelected");
                    NotifyPropertyChanged("SubMenuContent");
                }
            }
        }

        public bool EventLogIsSelected
        {
            get
            {
                if (_MainOptionSelected == "EventLogIsSelected")
                    return true;
                return false;
            }
            set
            {
                if (value && _MainOptionSelected != "EventLogIsSelected")
                {
                    _MainOptionSelected = "EventLogIsSelected";
                    NotifyPropertyChanged("EventLogIsSelected");
                    NotifyPropertyChanged("SubMenuContent");
                }
            }
        }

        /// <summary>
        /// Same pattern as the other options, written as a direct comparison.
        /// </summary>
        public bool DataLoggingIsSelected
        {
            get 
            { 
                return _MainOptionSelected == "DataLoggingIsSelected";
            }
            set
            {
                if (value && _MainOptionSelected != "DataLoggingIsSelected")
                {
                    _MainOptionSelected = "DataLoggingIsSelected";
                    NotifyPropertyChanged("DataLoggingIsSelected");
                    NotifyPropertyChanged("SubMenuContent");
                }
            }
        }

        /// <summary>
        /// Firmware and memory dump are the two options that also admit NoConfig devices in
        /// MainOptionEvent.
        /// </summary>
        public bool FirmwareIsSelected
        {
            get
            {
                if (_MainOptionSelected == "FirmwareIsSelected")
                    return true;
                return false;
            }
            set
            {
                if (value && _MainOptionSelected != "FirmwareIsSelected")
                {
                    _MainOptionSelected = "FirmwareIsSelected";
                    NotifyPropertyChanged("FirmwareIsSelected");
                    NotifyPropertyChanged("SubMenuContent");
                }
            }
        }



        public bool MemoryDumpIsSelected
        {
            get
            {
                if (_MainOptionSelected == "MemoryDumpIsSelected")
                    return true;
                return false;
            }
            set
            {
                if (value && _MainOptionSelected != "MemoryDumpIsSelected")
                {
                    _MainOptionSelected = "MemoryDumpIsSelected";
                    NotifyPropertyChanged("MemoryDumpIsSelected");
                    NotifyPropertyChanged("SubMenuContent");
                }
            }
        }

        /// <summary>
        /// Records whether the last read returned Visible, so that SubMenuContent is notified only
        /// on the change from hidden to visible.
        /// </summary>
        bool _SubMenuVisibility;
        public Visibility SubMenuVisibility
        {
            get {
                // only show the submenu when one or more devices are present
                if (MainMenuIsEnabled == false || GetMainOptionSelection() == null)
                {
                    _SubMenuVisibility = false;
                    return Visibility.Collapsed;
                }
                //we need to kick the notification to cause the view to update right away
                if (_SubMenuVisibility == false)
                {
                    // E.g. when the first device appears, the previous read had collapsed the
                    // submenu, so the flag flips and the content is requested once more.
                    _SubMenuVisibility = true;
                    NotifyPropertyChanged("SubMenuContent");
                }
                return Visibility.Visible;

            }
        }

        // Content of submenu in menu
        public object SubMenuContent
        {
            // Every read rebuilds the content through MainOptionEvent, which also resets the
            // allowed selection states and notifies SubMenuVisibility.
            get { return MainOptionEvent(); }
        }

        public string DeviceListHeader
        {
            get
            {
                // Counts every view in the list, including those with a hidden checkbox.
                if (GuiMng.Get.DeviceViews.GetDeviceViewList().Count == 0)
                    return "No controllers were detected. Plug in USB cable to controller and apply battery voltage to controller power terminals.";
                else
                    return "The following controllers are connected to the computer:";
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<DeviceView> DeviceListViewModel
        {
            get
            {
                // A new ObservableCollection copied from the live list on each read; the UI picks
                // up changes only when DeviceListViewModel is notified.
                return new System.Collections.ObjectModel.ObservableCollection<DeviceView>(GuiMng.Get.DeviceViews.GetDeviceViewList());
            }
        }

        public string GetMainOptionSelection()
        {
            return this._MainOptionSelected;
        }

        /* Display the submenu of the selected mainMenu option */

        public object MainOptionEvent()
        {
            return MainOptionEvent(GetMainOptionSelection());
        }

        /// <summary>
        /// The selection states for the option are applied before the checked devices are counted.
        /// </summary>
        public object MainOptionEvent(string MenuOption)
        {
            // Reading SubMenuVisibility in response can in turn notify SubMenuContent when the
            // submenu becomes visible.
            NotifyPropertyChanged("SubMenuVisibility");

            if (MenuOption == "FirmwareIsSelected"
                    || MenuOption == "MemoryDumpIsSelected")
            {
                // The flags are ORed, so Ready or NoConfig devices are both allowed; every other
                // option allows only Ready.
                GuiMng.Get.DeviceViews.DeviceSelAllowed = DeviceSelectionStates.Ready | DeviceSelectionStates.NoConfig;
            }
            else
            {
                GuiMng.Get.DeviceViews.DeviceSelAllowed = DeviceSelectionStates.Ready;
            }

            // With no checked, visible device, the placeholder view is shown whatever option is
            // selected.
            if (GuiMng.Get.DeviceViews.GetNumOfCheckedDevices() == 0) 
                return new NoDevicesSelectedView();
            // Some submenus come from Create factories, others are constructed new on every read.
            if (MenuOption == "OpenMainButtonIsSelected") // display open submenu
                return NewDefSetMenu.Create();
            else if (MenuOption == "ReadMainBooleanIsSelected") // display read submenu
                return ReadMenu.Create();
            else if (MenuOption == "StoreMainBooleanIsSelected") // display store submenu
                return StoreMenu.Create();
            else if (MenuOption == "EventLogIsSelected") // display event/advanced log submenu
                return new EventLogMenu();
            else if (MenuOption == "DataLoggingIsSelected") // display data logging
                return new DataLoggingMenu();
            else if (MenuOption == "FirmwareIsSelected") // display firmware flashing submenu
                return ProgramMenu.Create();
            else if (MenuOption == "MemoryDumpIsSelected") // display memory dump submenu
                return MemoryDumpMenuView.Create();
            // A name that matches no option gives null content.
            return null;
        }

        // Device view updates require us updating many parts of the GUI. 
        // we do a blanket notify instead of trying to figure out what exactly to notify, KISS. 
        void DeviceViewUpdate(object sender, EventArgs e)
        {
            NotifyPropertyChanged("MainMenuIsEnabled");
            NotifyPropertyChanged("SubMenuContent");
            NotifyPropertyChanged("DeviceListHeader");
            NotifyPropertyChanged("DeviceListViewModel");
            // Runs after the notifications so the file count follows the current checked set.
            DeviceSelectionChanged();
        }

        /// <summary>
        /// A checkbox change affects only the submenu and the file count, not the device list or
        /// its header.
        /// </summary>
        void DeviceCheckedUpdate(object sender, EventArgs e)
        {
            NotifyPropertyChanged("SubMenuContent");
            DeviceSelectionChanged();
        }

        void DeviceSelectionChanged()
        {
            // The file count equals the number of checked, visible devices, e.g. two checked
            // devices give 2.
            FileSavePickerView.SetFileCount(GuiMng.Get.DeviceViews.GetNumOfCheckedDevices());
        }
    }
}
