using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Management;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Memory.Setting;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using ZenteVel.Utility;
using ZenteVel.Logging;
using EvlaLinConfigurator.UiCore.Conversion;
using ZenteVel.Versioning;
using EvlaLinConfigurator.UiCore.Triggers;
using ZenteVel.GUI;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.Utility;
using ZenteVel.ConfigMng;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
using Settings = ZenteVel.Setting.Settings;
/// <summary>
/// This does all requires to present and update settings
/// </summary>
public class ConfigUiHost : IConfigUiHostH, IConfigUiHost, IFindControl, ICfgUiHostCons
{
    public const int NoInstanceId = -1;

    #region Creator

    internal static ITask CreateTask(string ConfigKey) { return new OpenNewTask(ConfigKey); }
    internal static ITask CreateDefaultTask(string ConfigKey) { return new OpenNewTask(ConfigKey,false); }
    internal static ITask CreateWriteTask(ConfigUiHost Host)
    {
        if (Host == null)
            return null;
        return new WriteTask(Host);
    }

    #endregion

    /// <summary>
    /// A task that creates a ConfigUiHost from the ConfigKey passed in the creation.
    /// </summary>
    public class OpenNewTask : TaskBase, ITaskData, ITaskSource
    {
        private string _ConfigName;
        // data storage for this task.
        private ConfigUiHost _Host;
        private System.ComponentModel.BackgroundWorker _bw;
        private bool _UpdateWithPreviousTaskSettings = true;

        public OpenNewTask(string ConfigName)
        {

            _ConfigName = ConfigName;
        }
        public OpenNewTask(string ConfigName, bool UpdateWithPreviousTaskSettings)
        {

            _ConfigName = ConfigName;
            _UpdateWithPreviousTaskSettings = UpdateWithPreviousTaskSettings;
        }
        public override void Start(ITask Source, System.Threading.CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Verbose, 0, $"ConfigUiHost>OpenNewTask>Start: Entered.");

            _Cancel = Token;

            if (_Cancel.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = (int)EvlaLinConfigurator.Errors.CancelledByUser;
                Log.Logger.LogEvent(LogEventType.Verbose, 0, $"ConfigUiHost>OpenNewTask>Start: Cancelled.");
                OnUpdate(TaskUpdateType.Finished);
                return;
            }

            Log.Logger.LogEvent(LogEventType.Verbose, 0, $"ConfigUiHost>OpenNewTask>Start: Start background worker.");

            _bw = new System.ComponentModel.BackgroundWorker();
            // Cancellation is checked only before the worker starts; once running, the load cannot
            // be stopped.
            _bw.WorkerSupportsCancellation = false;
            _bw.WorkerReportsProgress = false;
            _bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
            _bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
            _Result = TaskResult.InProgress;
            // The previous task is passed as the worker argument so bw_DoWork can copy its
            // settings on the background thread; _Result stays InProgress until the worker sets
            // it.
            _bw.RunWorkerAsync(Source);
        }

        private void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            _Host = ConfigUiHostFactory.Create(_ConfigName);

            ITaskData PreviousTaskData = e.Argument as ITaskData;
            ITaskSource PreviousTaskSource = e.Argument as ITaskSource;
            // Previous settings are applied only when the earlier task exposes both its data and
            // its config info, both refer to the same memory map, and it reports settings;
            // otherwise the host starts from its own defaults.
            if (_Host != null && _UpdateWithPreviousTaskSettings && PreviousTaskData != null && PreviousTaskSource != null && PreviousTaskSource.GetConfigInfo().MemoryMap == _Host.ConfigInfo.MemoryMap && PreviousTaskData.IsSettingsAvailable())
            {
                _Host.Update(PreviousTaskData.GetSettings());
            }

            // A null host from the factory (unknown configuration) ends as ConfigurationObtainError.
            if (_Host == null)
            {
                _Result = TaskResult.Error;
                _Error = (int)Errors.ConfigurationObtainError;
                Log.Logger.LogEvent(LogEventType.Error, 0, "ConfigUiHost>OpenNewTask>bw_DoWork: Host is null.");
                return;
            }
            _Result = TaskResult.Finished;
            Log.Logger.LogEvent(LogEventType.Error, 0, "ConfigUiHost>OpenNewTask>bw_DoWork: Finished.");
        }

        private void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // An exception thrown in bw_DoWork arrives here through e.Error and overrides whatever
            // _Result the worker set; Completed is raised in every case so the task chain always
            // advances.
            if(e.Error != null)
            {
                _Result = TaskResult.Error;
                _Error = (int)Errors.Exception;
                Log.Logger.LogEvent(LogEventType.Error, 0, "ConfigUiHost>OpenNewTask>bw_RunWorkerCompleted: Error: {0}.",e.Error);
            }
            OnUpdate(TaskUpdateType.Finished);
        }
        /// <summary>
        /// Returns true if the Ds is available. Since this is the source task for ConfigUiHost and the data is stored 
        /// in that host the only data available is the Ds of the configuration being present.
        /// </summary>
        /// <returns></returns>
        public bool IsDsAvailable()
        {
            if (_Host == null)
                return false;
            return true;
        }
        /// <summary>
        /// Returns the Ds of the config ui host.
        /// </summary>
        /// <returns></returns>
        public Mem GetOutputDs()
        {
            if (_Host == null)
                return null;
            return _Host.GetInfoForWrite(null);
        }
        /// <summary>
        /// Returns true if settings are available
        /// </summary>
        /// <returns></returns>
        public bool IsSettingsAvailable()
        {
            if (_Host == null)
                return false;
            return true;
        }
        /// <summary>
        /// Returns the settings of the config ui host.
        /// </summary>
        /// <returns></returns>
        public Settings GetSettings()
        {
            if (_Host == null)
                return null;
            return _Host.GetSettings();
        }
        /// <summary>
        /// Returns the config info that is needed to create this task". Since this is a source task this allows for that
        /// to be returned
        /// </summary>
        /// <returns></returns>
        public ConfigXmlInfo GetConfigInfo()
        {
            // Unlike the other accessors this has no null guard, so it throws if the host was
            // never created.
            return _Host.ConfigInfo;
        }
    }
    /// <summary>
    /// This task will write the data to the unit given. It will try to skip over unchanged data.
    /// </summary>
    public class WriteTask : TaskBase, ITaskSource, ITaskData
    {
        private ConfigUiHost _Host;
        private Settings _SettingsToWrite;
        internal WriteTask(ConfigUiHost Host)
        {
            _Host = Host;
        }
        public override void Start(ITask Source, System.Threading.CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Verbose, 0, $"ConfigUiHost>WriteTask>Start: Entered.");

            if (Token.IsCancellationRequested)
            {
                _Result =  TaskResult.Error;
                _Error = (int)EvlaLinConfigurator.Errors.CancelledByUser;
                Log.Logger.LogEvent(LogEventType.Verbose, 0, $"ConfigUiHost>WriteTask>Start: Cancelled.");
            }
            else
            {
                // The settings are captured at start, so later edits in the host are not part of
                // this task's output.
                _SettingsToWrite = _Host.GetSettings();
                _Result = TaskResult.Finished;
                Log.Logger.LogEvent(LogEventType.Verbose, 0, $"ConfigUiHost>WriteTask>Start: Success.");
            }
            OnUpdate(TaskUpdateType.Finished);
        }

        public ConfigXmlInfo GetConfigInfo()
        {
            return _Host.ConfigInfo;
        }

        public bool IsDsAvailable()
        {
            // This task only carries settings and never a memory image, so downstream tasks must
            // take the settings path.
            return false;
        }

        public Mem GetOutputDs()
        {
            return null;
        }

        public bool IsSettingsAvailable()
        {
            if (_SettingsToWrite != null)
                return true;
            return false;
        }

        public Settings GetSettings()
        {
            return _SettingsToWrite;
        }
    }
    /// <summary>
    /// This is the delegate that is needed to request specific data to be stored.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void StoreRequestHandler(object sender, StoreRequestEventArgs e);
    /// <summary>
    /// This is the event argument that is needed to request data to be stored. It contains a setting ui item.
    /// </summary>
    public class StoreRequestEventArgs : EventArgs
    {
        private ConfigUiItem _Item;
        public StoreRequestEventArgs(ConfigUiItem Item)
        {
            _Item = Item;
        }
        public ConfigUiItem Item { get { return _Item; } }
    }


    #region Public properties


    /// <summary>
    /// Construct settings management
    /// </summary>
    /// <param name="UiSrc"></param>
    public ConfigUiHost(UiCulture UiSrc)
    {
        _UiSrc = UiSrc;
    }

    public ConfigUiHost(ZenteVel.GUI.UiCulture UiSrc,int InstanceId, IFindControl AlternateSettingSource)
    {
        _UiSrc = UiSrc;
        _InstanceId = InstanceId;
        _ParentSettingsSource = AlternateSettingSource;
        _ActivePermissionCodes = new List<int>();
    }
    /// <summary>
    /// Initate the instance only. Make it available to start workng, but will not start the process.
    /// </summary>
    /// <param name="Settings"></param>
    public void Init(SettingGroupUiItem Settings, ConfigSource ConfigSource)
    {
        _Settings = Settings;
        _CfgSrc = ConfigSource;

        string passwordkey = _CfgSrc.GetSettingMenuHooks().GetPasswordKey();
        if (passwordkey != null)
        {
            // The password setting is inserted as the first child of the first group, so the root
            // must already have at least one child that is a SettingGroupUiItem, or this throws.
            var settings = (SettingGroupUiItem)_Settings.Children[0];
            SettingPassword passwordSetting = new SettingPassword(passwordkey, this, settings,_CfgSrc);
            settings.Children.Insert(0, passwordSetting);
        }

        // Spacing needs text measurement, which depends on the culture source; without it the name
        // widths are left unset.
        if (UiSrc != null)
        {
            InitSettingSpacing();
        }
        // This flag is set before the post-init notifications run, because ChangeNotification
        // ignores every call while it is false.
        _IsChildrenInit = true;

        // Post-init registers run once here so dependent settings get their initial state from the
        // defaults.
        NotifySettings(_CfgSrc.GetPostInitEventRegisters());
    }
    /// <summary>
    /// Contains the InstanceId of this settings management. This can be used to directly compare two instances, without the need of comparing reference addresses.
    /// </summary>
    public int InstanceId { get { return _InstanceId; } }
    /// <summary>
    /// Returns true when the instance and all other children are initiated. Initiations are not in an order. Do not rely on the information in one setting to
    /// setup the ui in another setting.
    /// </summary>
    public bool IsChildrenInit { get { return _IsChildrenInit; } }
    /// <summary>
    /// Returns the the configuration source.
    /// </summary>
    public ConfigSource ConfigSrc { get { return _CfgSrc; } }
    /// <summary>
    /// Returns the configuration source through its interface.
    /// </summary>
    public IConfigSource IConfigSrc { get { return _CfgSrc; } }

    /// <summary>
    /// Returns information about the configuration file
    /// </summary>
    public ZenteVel.ConfigMng.ConfigXmlInfo ConfigInfo { get { return _CfgSrc.ConfigInfo; } }
    /// <summary>
    /// Gets the user name from the configuration source.
    /// </summary>
    public string MemMapUserName
    {
        get
        {
            // Without a culture or a configuration there is no name.
            if(_UiSrc == null || _CfgSrc == null)
                return null;
            return _UiSrc.CultureSource.GetMemMapUserName();
        }
    }
    public string MemMapVersionUserName
    {
        get
        {
            StringBuilder Versions = new StringBuilder();
            if(_CfgSrc.ConfigInfo.MemMapVersions != null)
            {
                string[] rv = ZenteVel.Versioning.FwVersion.Create(_CfgSrc.ConfigInfo.MemMapVersions).ToArray();
                List<string> CultureKeys = _CfgSrc.GetMemMapVersionCultureKeys();

                // Culture names replace version strings position by position; surplus versions
                // beyond the key count keep their raw text, and a key with no name also keeps the
                // raw text. For example, three versions with two keys rename the first two only.
                if (CultureKeys.Count > 0)
                {
                    for (int i = 0;i < rv.Length; i++)
                    {
                        if (i == CultureKeys.Count)
                            break;
                        string tmp = _UiSrc.CultureSource.GetUserName(CultureKeys[i]);
                        rv[i] = tmp == null ? rv[i] : tmp;
                    }
                }
                Versions.Append(String.Join(",", rv));
            }
            else
                Versions.Append("all");
            return Versions.ToString();
        }
    }
    public string ConfigUserName
    {
        get
        {
            string CultureKey = _CfgSrc.GetConfigNameCultureKey();
            return _UiSrc.CultureSource.GetUserName(CultureKey);
        }
    }
    public string ConfigVersionUserName
    {
        get
        {
            string tmp = _UiSrc.CultureSource.GetUserName(_CfgSrc.GetConfigVersionCultureKey());

            // The configuration version is shown as plain text when the culture has no user name
            // for it.
            if (tmp == null)
                tmp = _CfgSrc.ConfigInfo.Version.ToString();
            return tmp;
        }
    }
    public UiCulture UiSrc { get { return _UiSrc; } set { _UiSrc = value; } }
    /// <summary>
    /// Returns the setting root. The root is where all children are kept.
    /// </summary>
    public SettingGroupUiItem Settings { get { return _Settings; } }
    public List<ConfigUiItem> SettingsTree { get { return _Settings.Children; } }
    /// <summary>
    /// Includes the children of the root. This does not include the actually item that is notified and has changed.
    /// </summary>
    public List<ConfigUiItem> ConfigCollection
    {
        get
        {
            // This is a shallow copy of the root's direct children, so adding to or removing from
            // it does not change the tree.
            List<ConfigUiItem> tmp = new List<ConfigUiItem>();
            foreach(ConfigUiItem stmp in _Settings.Children)
            {
                tmp.Add(stmp);
            }
            return tmp;
        }
    }
    /// <summary>
    /// Returns true if Advanced Mode is active. Use this to know if you need to print advanced mode information
    /// </summary>
    public bool AdvancedModeActive { get { return _ActivePermissionCodes.Contains((int)EvlaLinConfigurator.PermissionCodes.AdvancedMode); } }
    /// <summary>
    /// Contains all active permission codes.
    /// </summary>
    public ReadOnlyCollection<int> ActivePermissionCodes { get { return new ReadOnlyCollection<int>(_ActivePermissionCodes); } }

    #endregion


    #region Public methods

    internal SettingGroupHolder GetToc(ConfigUiItem SelectedItem)
    {
        // The table of contents root holds no item and no parent; only its children are shown.
        SettingGroupHolder ToC = new SettingGroupHolder(null, null);
        ToC.Children = GetToc(_Settings, SelectedItem, ToC);
        return ToC;
    }


    /// <summary>
    /// Performs a visit through the settings tree.
    /// </summary>
    /// <param name="IVisitor"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public void Visit(IVisitConfigHost IVisitor)
    {
        if (IVisitor == null)
            throw new ArgumentNullException(nameof(IVisitor));

        IVisitor.VistedStarted(this, ConfigInfo);
        Visit(_Settings.Children, IVisitor);
        IVisitor.VisitEnded();
    }

    /// <summary>
    /// Gets all settings defined in the configuration file.
    /// </summary>
    internal Mem GetMemoryForRead()
    {
        Mem Data = new Mem();
        GetMemoryForRead(_Settings, Data);
        return Data;
    }
    /// <summary>
    /// Returns the information needed to create an image
    /// </summary>
    /// <param name="MemRead">Contains the memory image that was read in from the unit. Pass an empty Mem require the memory image
    /// of all that could be updated. Pass the memory image that was read to only get the memory from the configuration that 
    /// needs to be updated to the unit</param>
    /// <returns></returns>
    public Mem GetInfoForWrite(Mem MemRead = null)
    {
        return GetInfoForWrite(this.Settings, MemRead);
    }
    internal Mem GetInfoForWrite(ConfigUiItem Setting, Mem MemRead = null)
    {
        bool Override = false;

        // A null setting means the whole tree is written under the normal write rules; an explicit
        // setting sets Override, which is passed to CanWrite so that subtree can be written.
        if (Setting == null)
            Setting = this.Settings;
        else
            Override = true;

        Mem Data = new Mem();
        // With a read image attached, the write image can be diffed against it so unchanged data
        // is skipped; with null, everything writable is included.
        Data.MemToDiffWith = MemRead;
        GetInfoForWrite(Setting, Data, Override);
        return Data;
    }
    /// <summary>
    /// Updates all items to the settings passed. This takes the low level format.
    /// </summary>
    /// <param name="Data"></param>
    public void Update(Mem Data)
    {
        // The raw data is kept in a field during the walk so NotifySettings can re-update
        // dependents that triggers change; it is cleared afterwards so later user edits are not
        // overwritten.
        _UpdateRawData = Data;
        Update(_Settings, Data);
        _UpdateRawData = null;
    }
    /// <summary>
    /// Updates all items with the settings passed
    /// </summary>
    /// <param name="Settings"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public void Update(Settings Settings)
    {
        if (Settings == null)
            throw new ArgumentNullException(nameof(Settings));

        // Settings saved in advanced mode switch advanced mode on before loading, so advanced
        // items accept their values. The mode is never switched off here.
        if (Settings.GetInfo.AdvancedMode && !IsAdvancedModeActive)
        {
            PermissionCodeToogle((int)PermissionCodes.AdvancedMode);
        }

        _UpdateXmlData = Settings;
        Update(_Settings, Settings);

        // The conversion step runs after every item has loaded, so it sees the fully updated tree.
        ConvertConfig.Apply(this, Settings);
        _UpdateXmlData = null;
    }
    /// <summary>
    /// Returns back Settings class with the values that are updatable.
    /// </summary>
    /// <returns></returns>
    public Settings GetSettings()
    {
        return GetSettings(_Settings);
    }
    internal Settings GetSettings(ConfigUiItem Item)
    {
        Settings tmp = new Settings();
        // The info record goes first and stores whether advanced mode was on, which
        // Update(Settings) later reads through GetInfo.
        tmp.Add(new SettingsXmlInfo(ConfigInfo, AdvancedModeActive));
        GetSettings(Item, tmp);
        return tmp;
    }
    /// <summary>
    /// Called by a child ui item to find another ui item.
    /// </summary>
    /// <param name="Key"></param>
    /// <returns></returns>
    public object FindControl(string Key)
    {
        object tmp = FindControl(Key, _Settings);
        // A local lookup wins; the parent source is asked only when no item in this tree has the
        // key.
        if (tmp == null && _ParentSettingsSource != null)
        {
            tmp = _ParentSettingsSource.FindControl(Key);
        }
        return tmp;
    }
    /// <summary>
    /// Return an IFindControl interface.
    /// </summary>
    /// <returns></returns>
    public IFindControl GetIFindControl() { return this; }
    /// <summary>
    /// Toogle permission codes. If a code is there remove it, otherwise add it.
    /// </summary>
    /// <param name="Code"></param>
    public void PermissionCodeToogle(int Code)
    {
        if(_ActivePermissionCodes.Contains(Code))
        {
            _ActivePermissionCodes.Remove(Code);
        }
        else
        {
            _ActivePermissionCodes.Add(Code);
        }
        // Every permission change re-evaluates dependents of the root, because visibility and
        // triggers may depend on the active codes.
        ChangeNotification(this.Settings);
    }
    /// <summary>
    /// Replace the active permission codes with new codes.
    /// </summary>
    /// <param name="NewCodes"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public void ReplacePermissionCodes(ICollection<int> NewCodes)
    {
        // The input is copied, so the caller's collection can change later without effect; a null
        // collection throws.
        _ActivePermissionCodes = new List<int>(NewCodes);
        ChangeNotification(this.Settings);
    }
    /// <summary>
    /// Notify that a field has changed. This will update corresponding children.
    /// </summary>
    /// <remarks>All parent items in the hierarchy are automatically updated prior to the notification process.</remarks>
    /// <param name="item">The Setting object that changed.</param>
    public bool ChangeNotification(ConfigUiItem item)
    {
        bool Changed = false;
        if (item == null)
            throw new ArgumentNullException(nameof(item));

        // Skipping the item currently being notified breaks the cycle where a dependent's change
        // would notify the item that triggered it.
        if (!_IsChildrenInit || item.Key == _CurrentItemBeingNotified)
            return Changed;

        List<string> EventRegisters = _CfgSrc.GetEventRegisters(item.Key);
        Changed = NotifySettings(EventRegisters);
        return Changed;
    }
    #endregion

    #region Private properties fields

    private readonly int _InstanceId = NoInstanceId;

    private ConfigSource _CfgSrc = null;

    private UiCulture _UiSrc;

    private SettingGroupUiItem _Settings = new SettingGroupUiItem();

    private IFindControl _ParentSettingsSource = null;

    private List<int> _ActivePermissionCodes = new List<int>();

    private bool _IsChildrenInit = false;

    #endregion


    #region Private methods

    private bool NotifySettings(IList<string> settingKeys)
    {
        bool Changed = false;

        foreach (string Register in settingKeys)
        {
            // Keys that resolve to nothing, or to a non ConfigUiItem, are skipped without error.
            ConfigUiItem DependentItem = FindControl(Register) as ConfigUiItem;
            if (DependentItem == null)
                continue;
            _CurrentItemBeingNotified = Register;
            bool TriggerTextChanged = TriggerGroups.ProcessTriggerGroups(_CfgSrc, this, DependentItem);

            if(TriggerTextChanged)
            {
                // During a bulk load, a dependent whose trigger text changed is reloaded from the
                // same source so its value matches its new layout. Groups are skipped because
                // their children are reloaded by the main walk.
                if (_UpdateRawData != null || _UpdateXmlData != null)
                {
                    if (DependentItem is SettingGroupUiItem == false && DependentItem is ISettingsUpdate)
                    {
                        if(_UpdateRawData != null)
                        {
                            if((DependentItem as ISettingsUpdate).CanDoDeviceUpdate())
                                Update(DependentItem, _UpdateRawData);
                        }
                        else
                            Update(DependentItem, _UpdateXmlData);
                    }
                }
            }
            // The marker is cleared before recursing so the dependent's own dependents can notify
            // back into the tree.
            _CurrentItemBeingNotified = null;

            if (TriggerTextChanged)
            {
                Changed = true;
                // This recursion spreads changes through chains of dependents; the only guard
                // against cycles is the single-item marker above.
                ChangeNotification(DependentItem);
            }
        }
        // True when a trigger changed any dependent.
        return Changed;
    }

    string _CurrentItemBeingNotified = null;

    private ConfigUiItem FindControl(string Key, ConfigUiItem Item)
    {
        if (Key == null)
            return null;

        if (Item.Key == Key)
            return Item;

        if(Item is ISettingsChildren)
        {
            foreach (ConfigUiItem ChildItem in ((ISettingsChildren)Item).GetChildren())
            {
                ConfigUiItem Result = FindControl(Key, ChildItem);
                if (Result != null)
                    return Result;
            }
            return null;
        }
        else
            return null;
    }
    private void Visit(List<ConfigUiItem> Items,IVisitConfigHost IVisitor)
    {
        foreach(ConfigUiItem Item in Items)
        {
            Visit(Item, IVisitor);
        }
    }
    private void Visit(ConfigUiItem Item, IVisitConfigHost IVisitor)
    {
        if (Item is ISettingsChildren)
        {
            IVisitor.GroupStarted(Item);
            Visit(((ISettingsChildren)Item).GetChildren(), IVisitor);
            IVisitor.GroupEnded(Item);
        }
        else
            IVisitor.Visit(Item);
    }
    private void InitSettingSpacing()
    {
        InitSettingSpacing(_Settings);
    }
    private void InitSettingSpacing(ISettingsChildren GroupItem)
    {
        string LongestUserName = GetLongestUserName(GroupItem.GetChildren());
        // An empty result means no direct leaf has a name, so widths stay unchanged; nested groups
        // are still processed below.
        if (LongestUserName != "")
        {
            System.Windows.Size Size = EvlaLinConfigurator.Utility.General.MeasureText(LongestUserName, new System.Windows.Media.FontFamily("Segoe UI"),
                System.Windows.FontStyles.Normal, System.Windows.FontWeights.Normal, System.Windows.FontStretches.Normal, 13.0);
            foreach (ConfigUiItem ItemX in GroupItem.GetChildren())
            {
                if (ItemX is ISettingsChildren == false)
                {
                    // Every leaf in a group gets the same width, the measured width of its longest
                    // name at 13 pt Segoe UI plus 10, so the value columns line up.
                    ItemX.UserNameWidth = Size.Width + 10.0;
                }
            }
        }
        foreach (ConfigUiItem ItemX in GroupItem.GetChildren())
        {
            if (ItemX is ISettingsChildren)
            {
                InitSettingSpacing((ISettingsChildren)ItemX);
            }
        }
    }
    private string GetLongestUserName(List<ConfigUiItem> Children)
    {
        string LongestUserName = "";
        foreach (ConfigUiItem ItemX in Children)
        {
            if (ItemX is ISettingsChildren == false)
            {
                // Length in characters is used to choose the name, not rendered width, so a
                // shorter but wider string can lose.
                if (ItemX.UserName != null && ItemX.UserName.Length > LongestUserName.Length)
                    LongestUserName = ItemX.UserName;
            }
        }
        return LongestUserName;
    }
    private List<SettingGroupHolder> GetToc(ConfigUiItem Item, ConfigUiItem SelectedItem, SettingGroupHolder Parent)
    {
        List<SettingGroupHolder> Settings = new List<SettingGroupHolder>();
        if (Item is ISettingsChildren)
        {
            foreach (ConfigUiItem XItem in ((ISettingsChildren)Item).GetChildren())
            {
                ISettingsChildren ItemChild = XItem as ISettingsChildren;
                // Groups flagged DisableToc are dropped along with their whole subtree;
                // ExcludeChildrenOnIndex keeps the group but lists none of its subgroups.
                if (XItem is ISettingsChildren && !ItemChild.GetDisplayFlags().HasFlag(SettingsGroupDisplay.DisableToc))
                {
                    SettingGroupHolder ts = new SettingGroupHolder(XItem, Parent);
                    if(XItem == SelectedItem)
                    {
                        ts.IsSelected = true;
                    }
                    Settings.Add(ts);
                    if (!ItemChild.GetDisplayFlags().HasFlag(SettingsGroupDisplay.ExcludeChildrenOnIndex))
                        ts.Children = GetToc(XItem, SelectedItem, ts);
                }
            }
        }
        return Settings;
    }
    private void GetMemoryForRead(ConfigUiItem Item, Mem Data)
    {
        // Read ranges are gathered for every item, groups included, so the memory read covers all
        // mapped bytes.
        Data.AddBytesForRead(IConfigSrc.GetMemoryMap(Item.Key).GetAllMems());
        if (Item is ISettingsChildren)
        {
            foreach (ConfigUiItem ChildItem in ((ISettingsChildren)Item).GetChildren())
            {
                GetMemoryForRead(ChildItem, Data);
            }
        }
    }
    /// <summary>
    /// This collection is for updating a device. This will only include items that can be output to a device.
    /// </summary>
    /// <param name="Item"></param>
    /// <param name="MemForWrite"></param>
    /// <param name="Override"></param>
    private void GetInfoForWrite(ConfigUiItem Item, Mem MemForWrite, bool Override)
    {
        // Children are handled before the item itself, so a group's own data is written after its
        // contents.
        if (Item is ISettingsChildren)
        {
            foreach (ConfigUiItem ChildItem in ((ISettingsChildren)Item).GetChildren())
            {
                GetInfoForWrite(ChildItem, MemForWrite, Override);
            }
        }

        var ItemData = Item as ISettingsGetData;
        if (ItemData != null && ItemData.CanWrite(Override))
        {
            ISettingMemMapSource SettingMemory = IConfigSrc.GetMemoryMap(Item.Key);
            List<sMem> SettingMemories = SettingMemory.GetSettingMems();
            // Items with no setting memory are skipped, so no checksum is produced for them.
            if (SettingMemories.Count != 0)
            {
                MemForWrite.UpdateMemToWrite(ItemData.GetLowLevelData(MemForWrite), SettingMemories);
                // The checksum is computed after the item's data has been placed in the write
                // image, so it covers the new values.
                MemChecksumHelper.GetChecksumMemData(SettingMemory.GetChecksum(), MemForWrite, SettingMemories);
            }
        }
    }

    private Mem _UpdateRawData = null;
    private Settings _UpdateXmlData = null;

    private void Update(ConfigUiItem Item, Mem Data)
    {
        if (Item is ISettingsChildren)
        {
            foreach (ConfigUiItem ChildItem in ((ISettingsChildren)Item).GetChildren())
            {
                Update(ChildItem, Data);
            }
        }
        ISettingsUpdate ItemAsUpdate = Item as ISettingsUpdate;
        if (ItemAsUpdate != null && ItemAsUpdate.CanDoDeviceUpdate())
        {
            ISettingMemMapSource SettingMemMap = IConfigSrc.GetMemoryMap(Item.Key);
            var VerifyKey = SettingMemMap.GetChecksumVerificationKey();
            // A setting tied to a verification control is left unchanged when that control reports
            // a bad checksum. The control must exist and be a VerifyChecksum, or the cast throws.
            if(VerifyKey != null)
            {
                VerifyChecksum VerifyCtrl = (VerifyChecksum)FindControl(VerifyKey);
                if (VerifyCtrl.IsChecksumOk == false)
                {
                    // Only this item is skipped; the item's children were already updated above.
                    return;
                }
            }

            byte[] MemForItem;
            if (MemMapHelper.GetByteArrayForRead(SettingMemMap, Data, out MemForItem))
            {
                bool UpdateItem = true;
                IMemChecksum ItemChecksum = SettingMemMap.GetChecksum();
                if (ItemChecksum.HasChecksum)
                {
                    // The stored checksum is read as an unsigned number and compared with one
                    // calculated over the item's bytes; on a mismatch the item keeps its current
                    // value.
                    Data.GetByteArrayForRead(ItemChecksum.GetChecksumLocation(),out var StoredChecksumBytes);
                    ulong StoredChecksum = ZenteVel.Utility.Numbers.BytesToUInt(StoredChecksumBytes);
                    if ((ulong)ItemChecksum.CalculateChecksum(MemForItem) != StoredChecksum)
                        UpdateItem = false;
                }

                if(UpdateItem)
                    ItemAsUpdate.Update(MemForItem);
            }
        }
    }
    private void Update(ConfigUiItem Item, Settings Set)
    {
        if (Item is ISettingsChildren)
        {
            foreach (ConfigUiItem ChildItem in ((ISettingsChildren)Item).GetChildren())
            {
                Update(ChildItem, Set);
            }
        }
        ISettingsUpdate ItemAsUpdate = Item as ISettingsUpdate;
        if (ItemAsUpdate != null)
        {
            // The indexer result is passed as given, so each item must cope with a key missing
            // from the settings.
            ItemAsUpdate.Update(Set[Item.Key], Set);
        }
    }
    private void GetSettings(ConfigUiItem Item, Settings Set)
    {
        if (Item is ISettingsChildren)
        {
            foreach (ConfigUiItem ChildItem in ((ISettingsChildren)Item).GetChildren())
            {
                GetSettings(ChildItem, Set);
            }
        }
        ISettingsGetDictionary ItemAsSetting = Item as ISettingsGetDictionary;
        if (ItemAsSetting != null)
        {
            ItemAsSetting.GetSettingsDictionary(Set);
        }
    }
    #endregion

    /// <summary>
    /// This needs to be called by an item that seeks to update the application with new settings.
    /// </summary>
    /// <param name="Item"></param>
    private void OnStoreRequest(ConfigUiHost Host,ConfigUiItem Item)
    {
        if (StoreRequest != null)
            StoreRequest(Host, new StoreRequestEventArgs(Item));
    }
    #region IConfigUiHost
    /// <summary>
    /// Storage Request
    /// </summary>
    public event StoreRequestHandler StoreRequest;

    /// <summary>
    /// Return the ui culture
    /// </summary>
    public UiCulture UiCulture { get { return _UiSrc; } }
    public void RequestStore(ConfigUiItem Item)
    {
        OnStoreRequest(this,Item);
    }
    public bool IsAdvancedModeActive { get { return _ActivePermissionCodes.Contains((int)PermissionCodes.AdvancedMode); } }
    public string ThemeId { get { return System.Windows.Application.Current.FindResource("ThemeId") as string; } }
    public bool IsMatch(object Host)
    {
        // This is reference equality unless Equals is overridden, so two hosts match only if they
        // are the same instance.
        if (this.Equals(Host))
            return true;

        return false;
    }

    public IConfigUiHostH GetParent()
    {
        // The cast throws when the alternate source is an IFindControl that is not a ConfigUiHost;
        // a null source gives null.
        return (ConfigUiHost)_ParentSettingsSource;
    }
    public IConfigUiHost GetHost()
    {
        return this;
    }
    public IConfigUiHostH GetHostH(IConfigUiHost Host)
    {
        return (ConfigUiHost)Host;
    }
    public IConfigUiHostH GetParent(IConfigUiHost Host)
    {
        return (ConfigUiHost)((ConfigUiHost)Host)._ParentSettingsSource;
    }

    #endregion
}

}
