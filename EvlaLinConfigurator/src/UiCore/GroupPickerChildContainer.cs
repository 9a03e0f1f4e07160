/*
 * Holds one ConfigUiItem for a group picker's child list and exposes a command that reports this
 * container to the owner's removal callback, leaving the actual removal to the owner.
 */
using System;
using System.Collections.Generic;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.GUI;
using ZenteVel.ConfigMng;


namespace EvlaLinConfigurator.UiCore
{
    public class GroupPickerChildContainer
    {
        private bool _IsVisible;
        private ConfigUiItem _Item;
        private Action<GroupPickerChildContainer> _RemovalNotice;
        private Command _CmdGroupPickerRemoveChild;


        public GroupPickerChildContainer(ConfigUiItem Item, Action<GroupPickerChildContainer> RemovalNotice)
        {
            _Item = Item;
            _RemovalNotice = RemovalNotice;
            _CmdGroupPickerRemoveChild = new Command(CmdGroupPickerRemoveChild, true);
        }

        /// <summary>
        /// Builds a new one-item list on every read, so changes to that list do not affect the
        /// container.
        /// </summary>
        public List<ConfigUiItem> Item { get { return new List<ConfigUiItem>() { _Item }; } }

        public bool IsVisible
        {
            // IsVisible raises no change notification; the setter's comparison only skips
            // assigning the same value again.
            get { return _IsVisible; }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                }
            }
        }

        //UI Properties
        #region CGroupPickerRemoveChild
        public Command CGroupPickerRemoveChild
        {
            get
            {
                return _CmdGroupPickerRemoveChild;
            }
        }
        /// <summary>
        /// A null callback passed to the constructor throws NullReferenceException here, when the
        /// command executes.
        /// </summary>
        private void CmdGroupPickerRemoveChild()
        {
            _RemovalNotice(this);
        }
        #endregion
    }
}
