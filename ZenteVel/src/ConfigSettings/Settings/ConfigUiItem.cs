/*
 * Base for one configuration UI item. It holds the item's key, parent, host and settings source,
 * and raises property-change notifications plus the VisibilityChanged and SelectionChanged events
 * only when IsVisible or IsSelected actually change value. Init stores host, parent and source
 * first, then pulls the read/write type and visibility from the source through the property
 * setters, so those changes reach Host.ChangeNotification of the newly bound host.
 * ChangeVisibility and ChangeRwType let actions alter the item and report whether anything
 * changed. The store command hands the item to the host's RequestStore.
 */
using System;
using ZenteVel.GUI;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Action;

namespace ZenteVel.ConfigSettings.Settings
{
    public abstract class ConfigUiItem : ViewBase, IActChangeVisibility, IActChangeRwType
    {
        #region Events

        public class VisibilityEventArgs : System.EventArgs
        {
            public VisibilityEventArgs(bool IsVisible)
            {
                this.IsVisible = IsVisible;
            }

            public bool IsVisible { get; private set; }
        }

        public delegate void VisibilityChangedHandler(object sender, VisibilityEventArgs e);
        public event VisibilityChangedHandler VisibilityChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing is raised; the args carry the new
        /// visibility, and the sender is the item passed in.
        /// </summary>
        private void OnVisibilityChanged(ConfigUiItem Item, bool IsVisible)
        {
            if (VisibilityChanged != null)
                VisibilityChanged(Item, new VisibilityEventArgs(IsVisible));
        }

        public class SelectionChangedEventArgs : System.EventArgs
        {
            public SelectionChangedEventArgs(bool IsSelected)
            {
                this.IsSelected = IsSelected;
            }

            public bool IsSelected { get; private set; }
        }

        public delegate void SelectionChangedHandler(object sender, SelectionChangedEventArgs e);
        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Same pattern as visibility: no subscribers means no call, and the args carry the new
        /// selection state.
        /// </summary>
        private void OnSelectionChanged(ConfigUiItem Item, bool IsSelected)
        {
            if (SelectionChanged != null)
                SelectionChanged(Item, new SelectionChangedEventArgs(IsSelected));
        }

        #endregion

        protected string _Key;
        protected ConfigUiItem _Parent;
        protected IConfigUiHost _Host;
        protected ISettingSourceCommon _SetSrc;

        protected bool _IsVisible = true;
        protected bool _IsSelected;
        protected string _DisplayIndex = "0";       //in xml, this is the place in the main tree (0 if not in the main tree)
        protected string _MemMapIndex = "0";        //in xml, this is the place in the hardware memory map, if a memory setting. If -1, then have to drill down, if 0 then not memory setting.
        protected RWType _RwType;
        /// <summary>
        /// Built once in the constructor and bound to CmdThisSettingStore; exposed as
        /// CThisSettingStore.
        /// </summary>
        private Command _CmdThisSettingStore;

        protected string _UserName;
        private double _UserNameWidth;

        public ConfigUiItem()
        {
            _CmdThisSettingStore = new Command(CmdThisSettingStore, true);
        }

        /**************************
         * SHARED DATA SOURCE INFO
         */

        public ISettingSourceCommon SetSrc { get { return _SetSrc; } }


        /***********
         * Data to UI
         */

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                // Assigning the current value does nothing. The field is updated before notifying,
                // so property listeners and SelectionChanged handlers read the new state.
                if (value != _IsSelected)
                {
                    _IsSelected = value;
                    NotifyPropertyChanged("IsSelected");
                    OnSelectionChanged(this, _IsSelected);
                }
            }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set
            {
                // A real change notifies in a fixed order: property listeners, then
                // VisibilityChanged subscribers, then the host. Host must already be bound when
                // the value changes, since it is called without a null check.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    NotifyPropertyChanged("IsVisible");
                    OnVisibilityChanged(this, _IsVisible);
                    Host.ChangeNotification(this);
                }
            }
        }

        public RWType RwType
        {
            get { return _RwType; }
            set
            {
                // Unlike IsVisible, a read/write type change raises no property notification; only
                // the host is told.
                if (_RwType != value)
                {
                    _RwType = value;
                    Host.ChangeNotification(this);
                }
            }
        }

        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        public ConfigUiItem Parent
        {
            get { return _Parent; }
        }

        public IConfigUiHost Host
        {
            get{ return _Host; }
        }

        public string DisplayIndex
        {
            get { return _DisplayIndex; }
            set { _DisplayIndex = value; }
        }

        public string MemMapIndex
        {
            get { return _MemMapIndex; }
            set { _MemMapIndex = value; }
        }

        public string UserName
        {
            get
            {
                if (_Host == null || _Host.UiCulture == null)    //Before it is initialized, will not have a culture, check for it
                    return _UserName;

                // Once the host has a UI culture, the name comes from the culture source by _Key,
                // and the value stored through the setter is no longer returned.
                return _Host.UiCulture.CultureSource.GetUserName(_Key);
            }
            set { _UserName = value; }
        }

        public double UserNameWidth
        {
            get { return _UserNameWidth; }
            set
            {
                _UserNameWidth = value;
                NotifyPropertyChanged("UserNameWidth");
            }
        }

        public string ToolTip
        {
            get
            {
                // Without a host there is no tool tip; with one, the text is looked up by _Key in
                // the host culture's source.
                if (Host != null)
                    return _Host.UiCulture.CultureSource.GetToolTipHelp(_Key);

                return null;
            }
        }

        public string LocalHelpUrl { get { return null; } }
        public string OnlineHelpUrl { get { return null; } }
        public bool HelpAvailable { get { return false; } }

        /************
         * Commands
         */
        public Command CThisSettingStore { get { return _CmdThisSettingStore; } }

        /// <summary>
        /// Asks the settings source each time, so Init must have bound a non-null source before
        /// this is read.
        /// </summary>
        public bool CanStore { get { return _SetSrc.GetCanStore(); } }

        /*****************
         * Initialization
         */

        /// <summary>
        /// Binds the item to its host, parent and settings source.
        /// </summary>
        /// <param name="Host"></param>
        /// <param name="Parent"></param>
        /// <param name="SettingsSource"></param>
        public virtual void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon SettingsSource)
        {
            // The fields are set before the setters below run, because those setters call
            // Host.ChangeNotification and read state through it.
            _Host = Host;
            _Parent = Parent;
            _SetSrc = SettingsSource;

            // With a null source, RwType and IsVisible keep their current values (visible by
            // default).
            if (_SetSrc != null)
            {
                RwType = _SetSrc.GetRwType();
                IsVisible = _SetSrc.GetVisibility();
            }
        }

        /// <summary>
        /// Items without display-index handling report no change; SettingBool overrides this to
        /// rebind to a new index.
        /// </summary>
        public virtual bool ChangeDisplayIndex(string NewIndex)
        {
            return false;
        }
        
        /***********
         * Commands
         */

        void CmdThisSettingStore()
        {
            _Host.RequestStore(this);
        }

        public bool ChangeVisibility(SettingVisibility Vis)
        {
            // Only Visible shows the item; every other SettingVisibility value hides it. The
            // result is true only when the state flipped, e.g. Visible on an already visible item
            // returns false.
            switch (Vis)
            {
                case SettingVisibility.Visible:
                    if (!IsVisible)
                    {
                        IsVisible = true;
                        return true;
                    }
                    break;

                default:
                    if (IsVisible)
                    {
                        IsVisible = false;
                        return true;
                    }
                    break;
            }
            return false;
        }

        public bool ChangeRwType(RWType NewType)
        {
            // Returns true only when the type differs, and then the RwType setter also notifies
            // the host.
            if (RwType != NewType)
            {
                RwType = NewType;
                return true;
            }
            return false;
        }
    }
}
