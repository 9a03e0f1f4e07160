/*
 * Wraps a ConfigUiItem as a node of a navigation tree whose children are assigned from outside
 * through Children. Selecting any node writes the flag through to its item and walks up the Parent
 * chain to the root, which raises ItemSelected with the selected item as sender. Visibility is
 * copied from the item at construction, kept in step by the item's VisibilityChanged event, and
 * can be refreshed over a whole subtree through UpdateVisibility; each real change raises an
 * IsVisible notification.
 */
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.GUI;
using System;
using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;

namespace EvlaLinConfigurator.GUI.Manager
{
    // Class that represents the Setting Group objects that we use for Navigation
    public class SettingGroupHolder : ViewBase
    {
        /// <summary>
        /// UpdateVisibility iterates this list, so it must be assigned, even if empty, before that
        /// call.
        /// </summary>
        private List<SettingGroupHolder> _Children;
        private ConfigUiItem _SettingGroupObj;
        /// <summary>
        /// Null marks the root, which raises ItemSelected itself.
        /// </summary>
        private SettingGroupHolder _Parent;
        private bool _IsSelected;
        private bool _IsVisible = true;

        /// <summary>
        /// With a null item, the node stays visible and subscribes to nothing.
        /// </summary>
        internal SettingGroupHolder(ConfigUiItem Item, SettingGroupHolder Parent)
        {
            _SettingGroupObj = Item;
            _Parent = Parent;
            if (Item != null)
            {
                _IsVisible = Item.IsVisible;
                // The item's event keeps this holder reachable for as long as the item lives.
                Item.VisibilityChanged += ConfigUIItem_VisibilityChanged;
            }
        }

        // Event that is fired when this top level item is selected
        internal event EventHandler ItemSelected;
        /// <summary>
        /// The sender is the selected ConfigUiItem, not a holder.
        /// </summary>
        private void OnItemSelected(ConfigUiItem Item)
        {
            EventArgs e = new EventArgs();
            if (ItemSelected != null)
                ItemSelected(Item, e);
        }

        public string UserName
        {
            get
            {
                return _SettingGroupObj.UserName;
            }
        }


        public List<SettingGroupHolder> Children
        {
            get
            {
                return _Children;
            }
            set
            {
                _Children = value;
            }
        }

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                // Written through to the item, so the selection also shows on the ConfigUiItem.
                _SettingGroupObj.IsSelected = value;
                // Deselecting raises nothing.
                if (value)
                {
                    // E.g. a selected grandchild calls its parent's ChildWasSelected, which calls
                    // the root's, and the root raises ItemSelected with the grandchild's item.
                    if (_Parent == null)
                    {
                        OnItemSelected(_SettingGroupObj);
                    }
                    else
                    {
                        _Parent.ChildWasSelected(_SettingGroupObj);
                    }
                }
            }
        }

        public bool IsVisible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                // Notifies only on a real change.
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        /// <summary>
        /// Updates this node first, then each child recursively, depth first.
        /// </summary>
        internal void UpdateVisibility()
        {
            if (_SettingGroupObj != null)
            {
                IsVisible = _SettingGroupObj.IsVisible;
            }
            foreach (SettingGroupHolder sg in _Children)
            {
                sg.UpdateVisibility();
            }
        }

        private void ChildWasSelected(ConfigUiItem Item)
        {
            if (_Parent == null)
            {
                OnItemSelected(Item);
            }
            else
            {
                _Parent.ChildWasSelected(Item);
            }
        }

        private void ConfigUIItem_VisibilityChanged(object sender, ConfigUiItem.VisibilityEventArgs e)
        {
            // Reads the flag from the item rather than from the event arguments.
            IsVisible = _SettingGroupObj.IsVisible;
        }
    }
}
