/*
 * Represents a group node in the settings UI tree: it holds its child items, tracks whether it is
 * expanded, and reports a few standard property values taken from its host. SetUsabilityExpand
 * opens child groups automatically when they are small and flat, and ChangeDisplayIndex
 * re-initialises the group for a new display index and tells the host.
 */
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Management;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Repeat;
using ZenteVel.DataHandlers;
using System;
using System.Collections.Generic;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// represents a group of ui settings
    /// </summary>
    public class SettingGroupUiItem : ConfigUiItem, ISettingInit, ISettingsChildren, IGetVal
    {
        // ~properties    -------------------------------------------------
        
        /// <summary>
        /// configuration children controls
        /// </summary>
        private List<ConfigUiItem> _Children = new List<ConfigUiItem>();

        /// <summary>
        /// Backing field for IsExpanded; setting it directly from a derived class raises no change
        /// notification.
        /// </summary>
        protected Boolean _IsExpanded;



        public List<ConfigUiItem> Children
        {
            get { return _Children;  }
            // Replaces the whole list and notifies; GetChildren returns this same list, so
            // in-place edits show there but raise no Children change.
            set
            {
                _Children = value;
                NotifyPropertyChanged("Children");
            }
        }  // Children

        public Boolean            IsExpanded
        {
            get => _IsExpanded;
            set
            {
                // Equal values are skipped so no redundant change is raised.
                if (value == _IsExpanded)
                    return;

                _IsExpanded = value;
                NotifyPropertyChanged("IsExpanded");
            }
        }  // IsExpanded
        


        // ~initialization    ----------------------------------------------------
        
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            // Only forwards to the base; nothing group-specific happens here.
            base.Init(Host, Parent, DataSource);
        }  // Init
        

        
        // ~public functions    -------------------------------------------------

        /// <summary>
        /// Expands child groups with fewer than 7 visible children if no child group contains child groups.
        /// </summary>
        internal void SetUsabilityExpand()
        {
            // Example: child groups with 3 and 9 visible children and no nested groups; only the
            // first is expanded, since 3 < 7. If any child group holds a group of its own, none
            // are expanded. Groups that are already expanded are never collapsed.
            List<SettingGroupUiItem> childSettingGroups = GetChildSettingGroups();
            Boolean expand = true;
            foreach (SettingGroupUiItem sgui in childSettingGroups)
            {
                if (sgui.ContainsChildGroups())
                {
                    expand = false;
                    break;
                }
            }
            if (expand)
            {
                foreach (SettingGroupUiItem sgui in childSettingGroups)
                {
                    if (sgui.GetNumOfVisibleChildren() < 7)
                        sgui.IsExpanded = true;
                }
            }
        }  // SetUsabilityExpand

        public Int32 GetNumOfVisibleChildren()
        {
            Int32 Num = 0;
            foreach (ConfigUiItem item in _Children)
            {
                if (item.IsVisible)
                    Num++;
            }

            return Num;
        }  // GetNumOfVisibleChildren

        /// <summary>
        /// returns a list of child SettingGroupUiItem objects
        /// </summary>
        internal List<SettingGroupUiItem> GetChildSettingGroups()
        {
            List<SettingGroupUiItem> groups = new List<SettingGroupUiItem>();
            foreach (ConfigUiItem item in _Children)
            {
                // Matches the exact runtime type name, so instances of classes derived from
                // SettingGroupUiItem are not counted as groups here or in ContainsChildGroups.
                if (item.GetType().Name == nameof(SettingGroupUiItem))
                    groups.Add(item as SettingGroupUiItem);
            }

            return groups;
        }  // GetChildSettingGroups

        /// <summary>
        /// returns true if the children contains a group of type SettingGroupUiItem
        /// </summary>
        internal Boolean ContainsChildGroups()
        {
            foreach (ConfigUiItem item in _Children)
            {
                if (item.GetType().Name == nameof(SettingGroupUiItem))
                    return true;
            }

            return false;
        }  // ContainsChildGroups
        

        public override Boolean ChangeDisplayIndex(String NewIndex)
        {
            if (NewIndex != DisplayIndex)
            {
                // The index is stored first, then the source is pointed at it and base.Init reruns
                // with that source, so the host is notified only after the group reflects the new
                // index. When the index is unchanged nothing happens and false is returned.
                DisplayIndex = NewIndex;
                _SetSrc.UpdateDisplayIndex(NewIndex);
                base.Init(Host, Parent, _SetSrc);
                Host.ChangeNotification(this);
                return true;
            }

            return false;
        }  // ChangeDisplayIndex

        public List<ConfigUiItem> GetChildren() => _Children;  // GetChildren

        public SettingsGroupDisplay GetDisplayFlags() => SettingsGroupDisplay.None;  // GetDisplayFlags

        public Val GetVal(PropertyId Property)
        {
            switch (Property)
            {
                case PropertyId.Standard_Visibility:
                    // Not visible maps to Hidden, not Collapsed.
                    return new VisibilityVal(_IsVisible ? Visibility.Visible : Visibility.Hidden);
                case PropertyId.Standard_IsOemMode:
                    return new BoolVal(Host.IsAdvancedModeActive);
                case PropertyId.Standard_ActivePermissionCodes:
                    return new PermissionCodesVal(Host.ActivePermissionCodes);
                case PropertyId.Standard_ThemeId:
                    return new KeyVal(Host.ThemeId);
            }

            // Properties not listed above yield null.
            return null;
        }  // GetVal
    }  // SettingGroupUiItem
}  // EvlaLinConfigurator.UiCore
