/*
 * Builds and manages the settings tabs of the configurator, each backed by a config UI host that
 * holds the setting groups, a table of contents and the settings values. New tabs come from the
 * DisplayTask, which runs on a BackgroundWorker; it creates or reuses a view, optionally rebuilds
 * its host, and applies the settings taken from the task's source. Only after the worker completes
 * is the view added as a tab, selected, and its bound properties refreshed. Every live view is
 * kept in the static _EntityList, which backs tab numbering, lookup by linked device or file, and
 * removal on Dispose. Device link state follows the global device view updates and decides whether
 * store requests from the host reach the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Package.Device;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.GUI.ViewModels.Common;
using EvlaLinConfigurator.GUI.ViewModels.SettingsTab;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Versioning;

namespace EvlaLinConfigurator.GUI.Manager
{
    public class EntityView: ViewBase, GuiMng.IGuiTab, IUiPrompt, IDisposable
    {
        /// <summary>
        /// Event data for SettingsViewsChanged, carrying only why the set of settings tabs or a
        /// tab's name changed.
        /// </summary>
        public class SettingTabChangedArgs: EventArgs
        {
            private SettingTabChanged _Reason;

            public SettingTabChanged Reason
            {
                get { return _Reason; }
            }

            public SettingTabChangedArgs(SettingTabChanged Reason)
            {
                _Reason = Reason;
            }
        }

        /// <summary>
        /// Event data for LinkAvailability, raised when IsDeviceAvailable actually flips value.
        /// </summary>
        public class LinkAvailabilityEventArgs: EventArgs
        {
            private bool _IsLinkAvailable;

            public bool IsLinkAvailable
            {
                get { return _IsLinkAvailable; }
            }

            public LinkAvailabilityEventArgs(bool IsLinkAvailable)
            {
                _IsLinkAvailable = IsLinkAvailable;
            }
        }

        public delegate void SettingsTabChangedEventHandler(object sender, SettingTabChangedArgs e);

        public enum SettingTabChanged
        {
            Added,
            Removed,
            NameChanged
        };

        /// <summary>
        /// Untitled tabs are named by appending the tab identifier to this base, e.g. "Settings2".
        /// </summary>
        private const string BASE_TABH_NAME = "Settings";
        private const int MIN_TAB_IDENT = 1;
        /// <summary>
        /// Sentinel that keeps the search loop in GetTabIdent running until a free identifier is
        /// found; no live view ever holds it.
        /// </summary>
        private const int TAB_INVALID = -1;

        private bool _Disposed = false;
        private int _TabIdentifier = MIN_TAB_IDENT;
        private ConfigUiHost _Host;
        private SettingGroupHolder _Toc;
        private ConfigUiItem _SelectedGroup;
        /// <summary>
        /// Zero means no device is linked; every device check in this class tests against 0.
        /// </summary>
        private int _LinkedDeviceId = 0;
        /// <summary>
        /// Null means the tab is not bound to a file: GetTabName falls back to the numbered name
        /// and Save opens the save popup instead of writing directly.
        /// </summary>
        private String _LinkedFilePath = null;
        private bool _DeviceAvailable = false;
        /// <summary>
        /// Registry of every created view that has not been disposed; Create adds to it and Dispose
        /// removes from it, so a view that is never disposed stays in it.
        /// </summary>
        private static List<EntityView> _EntityList = new List<EntityView>();
        private Command _CSetLink;
        private Command _CSetUnlink;
        private Command _CSetRead;
        private Command _CSetStore;
        private Command _CSetSave;
        private Command _CSetSaveAs;
        private Command _CSetImport;
        private Command _CSetExport;
        private Command _CSetConvert;

        public object _ToolWindow;

        public static event SettingsTabChangedEventHandler SettingsViewsChanged;

        public event EventHandler<LinkAvailabilityEventArgs> LinkAvailability;

        /// <summary>
        /// Returns null when no culture is given or the host factory yields no host, so callers
        /// must check the result. On success the first entry of ConfigCollection becomes the shown
        /// group, which assumes the collection is not empty, and the view is registered before it
        /// is returned.
        /// </summary>
        internal static EntityView Create(String ConfigKey, String CultureType)
        {
            if(CultureType == null)
            {
                return null;
            }

            EntityView Entity = new EntityView();
            Entity.SetConfigUiHost(ConfigUiHostFactory.Create(ConfigKey, CultureType, Entity));

            if(Entity._Host == null)
            {
                return null;
            }
            // Identifier is taken before the view is added to _EntityList, so the new view does
            // not collide with itself in the search.
            Entity._TabIdentifier = GetTabIdent();
            Entity._SelectedGroup = Entity._Host.ConfigCollection[0];
            if(Entity._SelectedGroup is SettingGroupUiItem)
            {
                (Entity._SelectedGroup as SettingGroupUiItem).SetUsabilityExpand();
            }
            Entity._Toc = Entity._Host.GetToc(Entity._SelectedGroup);
            // The TOC subscription is removed in Dispose and swapped whenever DisplayTask rebuilds
            // the host.
            Entity._Toc.ItemSelected += Entity._Toc_ItemSelected;

            _EntityList.Add(Entity);
            return Entity;
        }

        internal static ITask CreateTask()
        {
            return new DisplayTask();
        }

        internal static ITask CreateTask(String FilePath)
        {
            return new DisplayTask(FilePath);
        }

        internal static ITask CreateTaskForDevice(int DeviceId)
        {
            return new DisplayTask(DeviceId);
        }

        internal static ITask CreateTask(EntityView SettingsView,
                                         Boolean CreateFromSource = false,
                                         bool DefaultBeforeUpdate = true)
        {
            return new DisplayTask(SettingsView, CreateFromSource, DefaultBeforeUpdate);
        }

        /// <summary>
        /// Returns the first registered view linked to the device, or null; a DeviceId of 0 matches
        /// any unlinked view.
        /// </summary>
        internal static EntityView GetLinkedView(int DeviceId)
        {
            foreach (EntityView Entity in _EntityList)
            {
                if(Entity._LinkedDeviceId == DeviceId)
                {
                    return Entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Hands out the live list itself, so callers see later additions and removals and must not
        /// change it.
        /// </summary>
        internal static List<EntityView> GetEntityViews()
        {
            return _EntityList;
        }

        /// <summary>
        /// Exact string comparison of paths, so the same file written with a different spelling or
        /// case is not matched.
        /// </summary>
        private static EntityView GetEntityViewMatchingSettingsFile(String FilePath)
        {
            foreach (EntityView Entity in _EntityList)
            {
                if(Entity._LinkedFilePath == FilePath)
                {
                    return Entity;
                }
            }
            return null;
        }

        /// <summary>
        /// Finds the smallest identifier from 1 upward that no registered view uses. Each hit
        /// restarts the scan with the next number, so list order does not matter: with views
        /// holding 1, 4 and 2, the scans move 1→2→3, and 3 is returned.
        /// </summary>
        private static int GetTabIdent()
        {
            int Result = TAB_INVALID;
            int Identifier = MIN_TAB_IDENT;
            while (Result == TAB_INVALID)
            {
                bool Identified = false;
                foreach (EntityView SettingsView in _EntityList)
                {
                    if(SettingsView._TabIdentifier == Identifier)
                    {
                        Identifier++;
                        Identified = true;
                        break;
                    }
                }
                if(Identified == false)
                {
                    Result = Identifier;
                }
            }
            return Result;
        }

        /// <summary>
        /// Private so views come only from Create; the constructor hooks the global device view and
        /// key combo events, which keep the view referenced until Dispose removes them.
        /// </summary>
        private EntityView()
            : base()
        {
            GuiMng.Get.DeviceViews.Update += new DeviceView.DeviceViewUpdateHandler(DeviceViewUpdate);
            KeyCombo.AdvKeyCombo += new KeyCombo.AdvKeyComboEventHandler(KeyCombo_AdvKeyCombo);

            _CSetLink    = new Command(CmdSetLink, true);
            _CSetUnlink  = new Command(CmdSetUnlink, true);
            _CSetRead    = new Command(CmdSetRead, true);
            _CSetStore   = new Command(CmdSetStore, true);
            _CSetSave    = new Command(CmdSetSave, true);
            _CSetSaveAs  = new Command(CmdSetSaveAs, true);
            _CSetImport  = new Command(CmdSetImport, true);
            _CSetConvert = new Command(CmdSetConvert, true);
            _CSetExport  = new Command(CmdSetExport, true);
        }

        public String        Title           { get{ return GetTabName(); } }
        public ConfigUiHost  Host            { get{ return _Host; } }
        public List<SettingGroupHolder>
                             TreeViewToc     { get{ return _Toc.Children; } }
        public List<ConfigUiItem> 
                             TreeView        { get{ return new List<ConfigUiItem>(){_SelectedGroup}; } }
        public bool          OemMode         { get{ return _Host.AdvancedModeActive; } }
        public bool          CloseButtonActivated
        {
            // Always reports false; only setting true has an effect.
            get 
            {
                return false;
            }
            set
            {
                if(value)
                {
                    // "Yes" is the left button, so confirming disposes the tab; the popup is shown
                    // through MsgBoxCallback as the tool window.
                    if(MessagePopup.Show("Are you sure you want to close this tab?", "Yes", "No", MsgBoxCallback) == MsgUserAction.LeftButton)
                    {
                        Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// One line per device key of the configuration: the culture's name for the key, then the
        /// firmware versions matching the configuration's memory map versions in parentheses, or
        /// "(all)" when no versions are given, e.g. "Name (1.0, 1.1)\n".
        /// </summary>
        public String DeviceStrings
        {
            get
            {
                StringBuilder DeviceInfos = new StringBuilder();
                for (int i = 0; i < _Host.ConfigInfo.DeviceKeys.Count; i++)
                {
                    DeviceMng Device = DeviceMng.Create(_Host.ConfigInfo.DeviceKeys[i]);
                    DeviceInfos.Append(_Host.UiSrc.CultureSource.GetUserName(_Host.ConfigInfo.DeviceKeys[i]));
                    DeviceInfos.Append(" (");
                    if(_Host.ConfigInfo.MemMapVersions != null)
                    {
                        DeviceInfos.Append(string.Join(", ", Device.GetFirmwareVersions(_Host.ConfigInfo.MemMapVersions)));
                    }
                    else
                    {
                        DeviceInfos.Append("all");
                    }
                    DeviceInfos.Append(")");
                    DeviceInfos.Append('\n');
                }
                return DeviceInfos.ToString(); 
            }
        }

        public String ConfigUserName          { get{ return _Host.ConfigUserName; } }
        public String ConfigVersionUserName   { get{ return _Host.ConfigVersionUserName; } }
        public String MemMapUserName          { get{ return _Host.MemMapUserName; } }
        public String MemMapVersionUserName   { get{ return _Host.MemMapVersionUserName; } }
        public DeviceIdent LinkedDeviceId     { get{ return DeviceEntity.GetDeviceId(_LinkedDeviceId); } }
        public bool DeviceInfoVisibility
        {
            get
            {
                // Any id below 1, including the unlinked value 0, hides the device info.
                if(_LinkedDeviceId < 1)
                {
                    return false;
                }
                 return true;
            }
        }
        public bool IsDeviceAvailable
        {
            get { return _DeviceAvailable; }
            // Notifies the binding and raises LinkAvailability only on a real change, so setting
            // the same value twice fires nothing.
            private set
            {
                if(_DeviceAvailable != value)
                {
                    _DeviceAvailable = value;
                    NotifyPropertyChanged("IsDeviceAvailable");
                    OnLinkAvailabilityChanged(_DeviceAvailable);
                }
            }
        }

        public String DeviceType
        {
            get { return DeviceEntity.GetDeviceTypeUserName(_LinkedDeviceId); }
        }

        public String SerialNumber
        {
            // The display strings below are looked up fresh on each get from the linked id;
            // callers raise NotifyPropertyChanged for them when the link changes.
            get { return " - " + DeviceEntity.GetSerial(_LinkedDeviceId); }
        }

        public String FirmwareVersion
        {
            get { return "Firmware: " + DeviceEntity.GetFirmwareVersion(_LinkedDeviceId); }
        }

        public String HardwareVersion
        {
            get { return "Hardware: " + DeviceEntity.GetHardwareVersion(_LinkedDeviceId); }
        }


        public object ToolWindow
        {
            get{ return _ToolWindow; }
            set
            {
                _ToolWindow = value;
                NotifyPropertyChanged("ToolWindow");
            }
        }


        public Command CSetSave { get { return _CSetSave; } }

        public Command CSetSaveAs { get { return _CSetSaveAs; } }

        public Command CSetLink { get { return _CSetLink; } }

        public Command CSetUnlink { get { return _CSetUnlink; } }

        public Command CSetRead { get { return _CSetRead; } }

        public Command CSetStore { get { return _CSetStore; } }

        public Command CSetImport { get { return _CSetImport; } }

        public Command CSetExport { get { return _CSetExport; } }

        public Command CSetConvert { get { return _CSetConvert; } }

        /// <summary>
        /// Used while the DisplayTask builds the view, before it is shown, so it only sets the id
        /// and availability and does not raise the device info notifications that SetLinkCallback
        /// raises.
        /// </summary>
        internal void LinkToDevice(Int32 DeviceId)
        {
            _LinkedDeviceId = DeviceId;
            IsDeviceAvailable = true;
        }

        public String GetTabName()
        {
            // A file-bound tab shows the file name with extension; otherwise the numbered base
            // name, e.g. identifier 3 gives "Settings3".
            if(_LinkedFilePath != null)
            {
                return Path.GetFileName(_LinkedFilePath); 
            }
            return BASE_TABH_NAME + _TabIdentifier.ToString();
        }

        public void CloseToolWindow()
        {
            ToolWindow = null;
        }

        /// <summary>
        /// Creates the GUI tab before raising Added, so listeners of SettingsViewsChanged can
        /// already find the tab.
        /// </summary>
        public void AddToTab()
        {
            GuiMng.CreateTabView(this, false);
            OnSettingsViewsChanged(this, SettingTabChanged.Added);
        }

        /// <summary>
        /// Ignores null and the host already in use, which keeps the current host when the factory
        /// fails. The StoreRequest handler is moved from the old host to the new one so only one
        /// host can trigger stores.
        /// </summary>
        private void SetConfigUiHost(ConfigUiHost Host)
        {
            if(Host != null && _Host != Host)
            {
                if(_Host != null)
                {
                    _Host.StoreRequest -= StoreRequestHandler;
                }
                _Host = Host;
                _Host.StoreRequest += StoreRequestHandler;

                // When the configuration's menu hooks ask for it, a load factory defaults entry is
                // put first in the first settings group; a rebuilt host goes through here again
                // and gets its own entry.
                if(_Host.ConfigSrc.GetSettingMenuHooks().CreateLoadFactoryDefaultsCommand())
                {
                    SettingGroupUiItem FirstGroup = (SettingGroupUiItem)_Host.Settings.Children[0];
                    FirstGroup.Children.Insert(0, new LoadFactoryDefaults(this, FirstGroup));
                }
            }
        }

        /// <summary>
        /// The key combo event is global, so only the view shown in the selected tab reacts to it.
        /// </summary>
        void KeyCombo_AdvKeyCombo(object sender, KeyCombo.AdvKeyComboEventArgs e)
        {
            if (GuiMng.Get.SelectedTabItem.DataContext == this)
            {
                _Host.PermissionCodeToogle(e.Code);
                // For code 0 the OemMode binding is refreshed after the host's permission toggle.
                if (e.Code == 0)
                {
                    NotifyPropertyChanged("OemMode");
                }
            }
        }

        /// <summary>
        /// Acts only when the shown group is no longer marked selected, i.e. the user picked
        /// another TOC entry; the sender becomes the single shown group, expanded if it is a group.
        /// </summary>
        void _Toc_ItemSelected(object sender, EventArgs e)
        {
            if (_SelectedGroup.IsSelected == false)
            {
                ConfigUiItem CUIItem = sender as ConfigUiItem;
                if (CUIItem is SettingGroupUiItem)
                {
                    (CUIItem as SettingGroupUiItem).IsExpanded = true;
                    (CUIItem as SettingGroupUiItem).SetUsabilityExpand();
                }
                _SelectedGroup = CUIItem;
                NotifyPropertyChanged("TreeView");
            }
        }

        /// <summary>
        /// Ignores updates while unlinked and updates for other devices.
        /// </summary>
        private void DeviceViewUpdate(object sender, DeviceView.DeviceViewUpdateEventArgs e)
        {
                if (_LinkedDeviceId == 0 || e.DeviceId != _LinkedDeviceId)
                {
                    return;
                }

                if (e.Status == DeviceView.DeviceViewStatus.Removed)
                {
                    // A removed device drops the link entirely; offline states only mark it
                    // unavailable so the link can come back.
                    UnlinkDevice();
                }
                else if (e.Status == DeviceView.DeviceViewStatus.TempOffline || 
                         e.Status == DeviceView.DeviceViewStatus.Offline)
                {
                    IsDeviceAvailable = false;
                }
                else if (e.Status == DeviceView.DeviceViewStatus.Online)
                {
                    IsDeviceAvailable = true;
                    NotifyPropertyChanged("FirmwareVersion");
                    DeviceView DeviceView = (DeviceView)sender;
                    // After reconnecting, the device's memory map version is checked again, and a
                    // device whose map the configuration no longer supports is unlinked.
                    if(!_Host.ConfigInfo.SupportsMemMapVersion(DeviceView.DriverObj.DeviceInfo.MemoryMapVersion))
                    {
                        UnlinkDevice();
                    }
                }
        }

        private void CmdSetSave()
        {
            // A tab already bound to a file writes straight to it; otherwise the popup asks for a
            // path and its callback binds the tab to the chosen file and renames the tab.
            if(_LinkedFilePath != null)
            {
                ConfiguratorTasks.SaveSettingsToFile(this, new FileIO(_LinkedFilePath));
            }
            else
            {
                ToolWindow = new SaveSettingsToFilePopup(Path.GetFileNameWithoutExtension(_LinkedFilePath), this,
                    delegate(string filepath){
                            _LinkedFilePath = filepath;
                            GuiMng.SetTabName(this, Path.GetFileName(filepath));
                            OnSettingsViewsChanged(this, SettingTabChanged.NameChanged);
                    });
            }
        }

        /// <summary>
        /// Always asks for a path and rebinds the tab to the chosen file, with the same callback as
        /// Save.
        /// </summary>
        private void CmdSetSaveAs()
        {
                ToolWindow = new SaveSettingsToFilePopup(Path.GetFileNameWithoutExtension(_LinkedFilePath), this,
                    delegate(string filepath)
                    {
                        _LinkedFilePath = filepath;
                        GuiMng.SetTabName(this, Path.GetFileName(filepath));
                        OnSettingsViewsChanged(this, SettingTabChanged.NameChanged);
                    });
        }

        private void CmdSetLink()
        {
                ToolWindow = new LinkToDeviceView(this, _Host, SetLinkCallback);
        }

        /// <summary>
        /// A return value of 0 means the link dialog was left without linking, and the current link
        /// is kept. Otherwise every device display property is refreshed for the new device.
        /// </summary>
        private void SetLinkCallback(int ReturnVal, int DeviceId)
        {
            if (ReturnVal == 0)
            {
                return;
            }
            _LinkedDeviceId = DeviceId;
            IsDeviceAvailable = true;
            NotifyPropertyChanged("DeviceType");
            NotifyPropertyChanged("SerialNumber");
            NotifyPropertyChanged("FirmwareVersion");
            NotifyPropertyChanged("HardwareVersion");
            NotifyPropertyChanged("DeviceInfoVisibility");
        }

        /// <summary>
        /// Unlinking needs confirmation through the left ("Yes") button; any other answer keeps the
        /// link.
        /// </summary>
        private void CmdSetUnlink()
        {
            if (MessagePopup.Show("This will create a standalone settings tab.  You will no longer be able to read from or store to the device from this tab. \n\nContinue?", "Yes", "No", MsgBoxCallback) != MsgUserAction.LeftButton)
            {
                 return;
            }
            UnlinkDevice();
        }

        /// <summary>
        /// The id is cleared before IsDeviceAvailable changes, so LinkAvailability listeners
        /// already see the view as unlinked.
        /// </summary>
        private void UnlinkDevice()
        {
            _LinkedDeviceId = 0;
            NotifyPropertyChanged("DeviceInfoVisibility");
            IsDeviceAvailable = false;
        }

        /// <summary>
        /// Read and Store use whatever device the current id maps to; the handler below shows how a
        /// store that depends on the link is gated.
        /// </summary>
        private void CmdSetRead()
        {
            ConfiguratorTasks.ReadSettingsAndUpdateView(this, DeviceEntity.GetDeviceId(_LinkedDeviceId));
        }

        private void CmdSetStore()
        {
            ConfiguratorTasks.StoreSettings(Host, DeviceEntity.GetDeviceId(_LinkedDeviceId)).Start();
        }

        /// <summary>
        /// Stores only the item named in the request when the device is linked and online;
        /// otherwise the message tells which of the two conditions failed, checking the link first.
        /// </summary>
        private void StoreRequestHandler(object Sender, ConfigUiHost.StoreRequestEventArgs Args)
        {
            if(_LinkedDeviceId != 0 && _DeviceAvailable == true)
            {
                ConfiguratorTasks.StoreSettings(Host, DeviceEntity.GetDeviceId(_LinkedDeviceId), Args.Item.Key).Start();
            }
            else
            {
                if(_LinkedDeviceId == 0)
                {
                    EvlaLinConfigurator.GUI.ViewModels.SettingsTab.MessagePopup.Show("The settings tab must be linked to a controller.", "OK", MsgBoxCallback);
                }
                else
                {
                    EvlaLinConfigurator.GUI.ViewModels.SettingsTab.MessagePopup.Show("The controller is offline.  Check the USB connections.", "OK", MsgBoxCallback);
                }
            }
        }

        private void CmdSetImport()
        {
            ICultureSource Culture = CultureMng.Get().Factory().GetCulture();
            string SettingType = Culture.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterSettingsName");
            string AllType = Culture.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterAllName");
            // Filter text is built as name|*.ext|all name|*.*, so the dialog offers the settings
            // extension and all files.
            OpenFileDialog OpenFile = new OpenFileDialog(Settings.GetExtension(), SettingType + "|*." + Settings.GetExtension() + "|" + AllType + "|*.*");
            string FilePath = OpenFile.Open();
            // A null path means the dialog was closed without choosing a file.
            if (FilePath == null)
            {
                return;
            }

            ConfiguratorTasks.ImportSettingsFromFileIntoEntityView(FilePath, this);
        }

        private void CmdSetExport()
        {
                ToolWindow = new ExportSettings(this, _Host, ConfigUserName, DeviceStrings);
        }

        private void CmdSetConvert()
        {
                ToolWindow = new ConvertSettings(this);
        }

        /// <summary>
        /// Raised after a DisplayTask finishes, since a rebuilt host can change every value these
        /// bindings read.
        /// </summary>
        private void NotifyConfigInfoChanged()
        {
            NotifyPropertyChanged("ConfigUserName");
            NotifyPropertyChanged("DeviceStrings");
            NotifyPropertyChanged("ConfigVersionUserName");
            NotifyPropertyChanged("MemMapUserName");
            NotifyPropertyChanged("MemMapVersionUserName");
            NotifyPropertyChanged("TreeViewToc");
            NotifyPropertyChanged("TreeView");
        }
        /// <summary>
        /// Shared callback for message popups: the popup is shown in the tool window slot while
        /// open and the slot is cleared on any other action.
        /// </summary>
        private void MsgBoxCallback(MessagePopup Popup,
                                    MsgCreateAction Action)
        {
            if(Action == MsgCreateAction.Show)
            {
                ToolWindow = Popup;
            }
            else
            {
                ToolWindow = null;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Runs once thanks to _Disposed. With Disposing true it unhooks every event this view
        /// subscribed to, removes the tab and the registry entry, and only then raises Removed, so
        /// listeners no longer find the view in _EntityList.
        /// </summary>
        protected virtual void Dispose(Boolean Disposing)
        {
            if (_Disposed == false)
            {
                if (Disposing == true)
                {
                    KeyCombo.AdvKeyCombo -= KeyCombo_AdvKeyCombo;
                    GuiMng.Get.DeviceViews.Update -= DeviceViewUpdate;
                    if (_Toc != null)
                    {
                        _Toc.ItemSelected -= _Toc_ItemSelected;
                    }
                    if (_Host != null)
                    {
                        _Host.StoreRequest -= StoreRequestHandler;
                    }

                    GuiMng.RemoveTabFromList(this);
                    _EntityList.Remove(this);
                    OnSettingsViewsChanged(this, SettingTabChanged.Removed);
                }
                _Disposed = true;
            }
        }

        /// <summary>
        /// Prompts share the single tool window slot with popups and dialogs, so showing one
        /// replaces whatever was shown there.
        /// </summary>
        public void ShowPrompt(object Prompt)
        {
            ToolWindow = Prompt;
        }

        public void ClosePrompt()
        {
            CloseToolWindow();
        }

        public void OnLinkAvailabilityChanged(bool IsLinkAvailable)
        {
            if (LinkAvailability != null)
            {
                LinkAvailability(this, new LinkAvailabilityEventArgs(IsLinkAvailable));
            }
        }

        /// <summary>
        /// Static event; the sender is the view concerned and the reason tells whether it was
        /// added, removed or renamed.
        /// </summary>
        private static void OnSettingsViewsChanged(EntityView SettingsView, SettingTabChanged Reason)
        {
            SettingTabChangedArgs e = new SettingTabChangedArgs(Reason);
            if(SettingsViewsChanged != null)
            {
                SettingsViewsChanged(SettingsView, e);
            }
        }

        /// <summary>
        /// Task that shows settings in a tab: it may create a new view, reuse one bound to the same
        /// file, or refresh a given view. The source passed to Start must provide both task data
        /// and task source; the work runs on a background worker and the view is shown in the
        /// completion handler.
        /// </summary>
        public class DisplayTask: TaskBase
        {
            private EntityView _ViewToLink;
            private Int32 _DeviceId;
            private String _FilePath;
            private bool _CreateHostFromSource;
            private System.ComponentModel.BackgroundWorker _bw;
            private EntityView _Entity;
            private bool _IsUpdate;
            private bool _DefaultSettingsBeforeUpdating = true;

            /// <summary>
            /// Used for a new tab with nothing linked; the host is built from the source's
            /// configuration key.
            /// </summary>
            public DisplayTask()
            {
                _CreateHostFromSource = true;
            }

            /// <summary>
            /// _CreateHostFromSource stays false here; it only matters when an existing view is
            /// refreshed.
            /// </summary>
            public DisplayTask(string FilePath)
            {
                _FilePath = FilePath;
            }

            public DisplayTask(Int32 DeviceId)
            {
                _DeviceId = DeviceId;
                _CreateHostFromSource = true;

            }

            /// <summary>
            /// Refreshes the given view; CreateFromSource chooses whose configuration key the
            /// rebuilt host uses, and DefaultBeforeUpdate chooses whether the host is rebuilt at
            /// all.
            /// </summary>
            public DisplayTask(EntityView SettingsView,
                               Boolean CreateFromSource,
                               bool DefaultBeforeUpdate)
            {
                _ViewToLink = SettingsView;
                _CreateHostFromSource = CreateFromSource;
                _DefaultSettingsBeforeUpdating = DefaultBeforeUpdate;
            }

            public override void Start(ITask Source, System.Threading.CancellationToken Token)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>Start. Entered Method.");

                // A cancelled task is reported as complete with USER_CANCELED and never starts the
                // worker.
                if (Token.IsCancellationRequested)
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>Start. User Canceled.");
                    _Result = TaskResult.Complete;
                    _Error = TaskError.USER_CANCELED;
                    OnUpdate(TaskUpdateType.Result);
                    return;
                }

                _bw = new System.ComponentModel.BackgroundWorker();
                _bw.WorkerSupportsCancellation = false;
                _bw.WorkerReportsProgress = false;
                _bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
                _bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

                Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>Start. Starting background worker.");
                // Working marks the task as still running; DoWork sets Complete only on failure,
                // which the completion handler uses to tell success from error.
                _Result = TaskResult.Working;
                _bw.RunWorkerAsync(Source);
            }

            private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                // The same Source object is cast to both interfaces; if either cast fails the task
                // ends with an error before any view is touched.
                ITaskData TaskData = e.Argument as ITaskData;
                ITaskSource TaskSource = e.Argument as ITaskSource;

                if (TaskData == null || TaskSource == null)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "EntityView>bw_DoWork. ITskData or iTskSrc is null.");
                    _Result = TaskResult.Complete;
                    _Error = TaskError.SETTINGSVIEW_SOURCE_AND_DATA_NOT_SUPPORTED;
                    return;
                }

                if(_ViewToLink != null)
                {
                    _Entity = _ViewToLink;
                }

                if (_Entity == null)
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>bw_DoWork. Entity does not exist.");
                    // Paths ending in ".image" never bind a tab to the file, so such files always
                    // open a new unbound tab.
                    if(_FilePath != null && !_FilePath.EndsWith(".image"))
                    {
                        // A tab already bound to this file is only selected again: the method
                        // returns before any settings are applied, and the completion handler then
                        // treats it as an update.
                        _Entity = GetEntityViewMatchingSettingsFile(_FilePath);
                        if(_Entity != null)
                        {
                            _IsUpdate = true;
                            return;
                        }
                    }
                    
                    // The culture comes from the common app setting; if Create fails, _Entity
                    // stays null and the check below ends the task with an error.
                    _Entity = Create(TaskSource.GetConfigInfo().Key, Configurator.GetCommonAppSettingKeyValue("CultureSelection"));
                    if(_Entity != null)
                    {
                        if (_DeviceId != 0)
                        {
                            _Entity.LinkToDevice(_DeviceId);
                        }
                        if (_FilePath != null && !_FilePath.EndsWith(".image"))
                        {
                            _Entity._LinkedFilePath = _FilePath;
                        }
                    }
                }
                else
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>bw_DoWork. Entity exists.");
                    _IsUpdate = true;
                    // Settings for a different memory map than the view's host are rejected and
                    // the view is left unchanged.
                    if(_Entity._Host.ConfigInfo.MemoryMap != TaskSource.GetConfigInfo().MemoryMap)
                    {
                        _Result = TaskResult.Complete;
                        _Error = TaskError.SETTINGSVIEW_MEMMAP_MISMATCH;
                        return;
                    }

                    if(_DefaultSettingsBeforeUpdating)
                    {
                        Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>bw_DoWork. Defaulting settings.");
                        // Rebuilding the host resets all values to defaults before the update. The
                        // key comes from the source or the view's own configuration depending on
                        // _CreateHostFromSource, and the culture is kept from the current host.
                        ConfigUiHost NewHost = ConfigUiHostFactory.Create(_CreateHostFromSource == true ? TaskSource.GetConfigInfo().Key :_Entity._Host.ConfigInfo.Key, _Entity._Host.UiCulture.CultureSource.GetCultureInfo().Type, _Entity);
                        if (NewHost != null)
                        {
                            // Keeps the user on the group with the same key in the new host; if
                            // that key is absent the first group is shown.
                            object SameKeyGroup = NewHost.FindControl(_Entity._SelectedGroup.Key);
                            if (SameKeyGroup != null)
                            {
                                _Entity._SelectedGroup = ((ConfigUiItem)SameKeyGroup);
                            }
                            else
                            {
                                _Entity._SelectedGroup = NewHost.ConfigCollection[0];
                            }
                            if (_Entity._SelectedGroup is SettingGroupUiItem)
                            {
                                (_Entity._SelectedGroup as SettingGroupUiItem).IsExpanded = true;
                                (_Entity._SelectedGroup as SettingGroupUiItem).SetUsabilityExpand();
                            }
                            // The old TOC's handler is detached before the TOC is replaced, so
                            // selections in the discarded TOC no longer reach this view.
                            _Entity._Toc.ItemSelected -= _Entity._Toc_ItemSelected;
                            _Entity._Toc = NewHost.GetToc(_Entity._SelectedGroup);
                            _Entity._Toc.ItemSelected += _Entity._Toc_ItemSelected;

                            // Permission codes active on the old host are carried over so the
                            // rebuild does not leave a mode the user had unlocked.
                            NewHost.ReplacePermissionCodes(_Entity._Host.ActivePermissionCodes);                                
                        }
                        // If NewHost is null, SetConfigUiHost keeps the old host and only the
                        // update below applies.
                        _Entity.SetConfigUiHost(NewHost);
                    }
                }

                if (_Entity == null || _Entity._Host == null)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "EntityView>bw_DoWork. Entity or Entiry Host is null.");
                    _Result = TaskResult.Complete;
                    _Error = TaskError.SETTINGSVIEW_ENTITY_OR_HOST_NULL;
                    return;
                }

                if (TaskData.IsSettingsAvailable())
                {
                    Settings NewSettings = TaskData.GetSettings();
                    // Settings from a file always arrive with advanced mode off. Settings from
                    // other sources get advanced mode switched on when the host already has it
                    // active, and are otherwise left as they came.
                    if(_FilePath == null)
                    {
                        if(_Entity.Host.AdvancedModeActive &&
                           NewSettings.GetInfo.AdvancedMode == false)
                        {
                            NewSettings.GetInfo.AdvancedMode = true;
                        }
                    }
                    else
                    {
                        NewSettings.GetInfo.AdvancedMode = false;
                    }
                    _Entity._Host.Update(NewSettings);
                }
                else
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "EntityView>bw_DoWork. Settings are not available.");
                    _Result = TaskResult.Complete;
                    _Error = TaskError.SETTINGSVIEW_SETTINGS_NOT_AVAILABLE;
                }
            }

            /// <summary>
            /// BackgroundWorker raises this on the context that started it when one exists, which
            /// is where the view is added to a tab and bindings are refreshed.
            /// </summary>
            private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>bw_RunWorkerCompleted. Entered method.");
                if (e.Error != null)
                {
                    _Result = TaskResult.Complete;
                    _Error = TaskError.SETTINGSVIEW_GENERROR;
                    Log.Logger.LogEvent(LogEventType.Error, 0, "EntityView>bw_RunWorkerCompleted. Unhandled exception: {0}.", e.Error);
                }
                else if (_Result != TaskResult.Complete)
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>bw_RunWorkerCompleted. Success.");
                    if (_IsUpdate == false)
                    {
                        _Entity.AddToTab();
                    }
                    GuiMng.SelectSettingsView(_Entity);
                    _Entity.NotifyConfigInfoChanged();
                    _Result = TaskResult.Success;
                }

                // The result is reported in every case, success or error, so listeners always
                // learn that the task ended.
                OnUpdate(TaskUpdateType.Result);
                Log.Logger.LogEvent(LogEventType.Information, 0, "EntityView>bw_RunWorkerCompleted. Exited method.");

            }
        }
    }
}
