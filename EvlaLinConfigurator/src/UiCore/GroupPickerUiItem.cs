using System;
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.GUI.Common;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Setting item that shows only the enabled setting groups and lets the user add the other
    /// visible groups back through a popup; removing a group clears the settings that control it.
    /// </summary>
    public class GroupPickerUiItem : ConfigUiItem, ISettingsChildren, ISettingInit, ISettingsUpdate
    {
        private GroupPickerUtil _groupPickerUtil;
        private List<ConfigUiItem> _Children = new List<ConfigUiItem>();
        private List<GroupPickerChildContainer> _UiChildren;
        private readonly Command _CmdGroupPickerAddChild;

        private ItemsPickerPopupView _View;

        public GroupPickerUiItem()
        {
            _CmdGroupPickerAddChild = new Command(CmdGroupPickerAddChild);
        }

        public List<ConfigUiItem> Children
        {
            get { return _Children; }
            set { _Children = value; }
        }

        public List<GroupPickerChildContainer> UiChildren
        {
            get { return _UiChildren; }
        }

        public Command CGroupPickerAddChild
        {
            get { return _CmdGroupPickerAddChild; }
        }


        /// <summary>
        /// Rebuilds the shown list from scratch: a visible child is shown only when at least one
        /// of its controlling settings is set and not false.
        /// </summary>
        private void CreateViewableList()
        {
            if (_UiChildren == null)
            {
                _UiChildren = new List<GroupPickerChildContainer>();
            }
            else
            {
                _UiChildren.Clear();
            }

            List<ConfigUiItem> listOfChildrenToShow = new List<ConfigUiItem>();

            foreach (ConfigUiItem child in _Children)
            {
                if (child.IsVisible && !IsGroupDisabled(child.Key))
                {
                    listOfChildrenToShow.Add(child);
                }
            }

            AddChildrenToView(listOfChildrenToShow);
        }

        /// <summary>
        /// Offers only visible groups that are still disabled and not already shown, so the popup
        /// cannot add the same group twice.
        /// </summary>
        private List<string> CreateSelectableList()
        {
            var keysOfUnselectedChildren = new List<string>();

            foreach (ConfigUiItem child in _Children)
            {
                if (child.IsVisible && IsGroupDisabled(child.Key))
                {
                    if (
                        _UiChildren.FindIndex(
                            x => x.Item[0].Key == child.Key) < 0)
                        keysOfUnselectedChildren.Add(child.Key);
                }
            }

            return keysOfUnselectedChildren;
        }

        /// <summary>
        /// A group counts as disabled only if every controlling setting is null or false; with no
        /// controlling settings it is always disabled.
        /// </summary>
        private bool IsGroupDisabled(string GroupKey)
        {
            bool AllDisabled = true;
            //Get value(s) that control availability of this group and see if all are disabled, in which case the group is considered disable
            IEnumerable<string> enabledGroupSettings = _groupPickerUtil.GetDisableGroupSettings(GroupKey);

            foreach (string setting in enabledGroupSettings)
            {
                // The cast result is used without a null check, so every controlling setting key
                // must resolve to a control that implements IGetVal.
                IGetVal getter = _Host.GetIFindControl().FindControl(setting) as IGetVal;
                Val result = getter.GetVal(PropertyId.Standard_Value);

                if (!((result == null) || (result == new BoolVal(false)))) //setting has a currently selected value that is not one of Off values
                {
                    AllDisabled = false;
                    break;
                }

            }

            return AllDisabled;
        }


        /// <summary>
        /// Clears every controlling setting so the removed group reads as unset and is offered
        /// again by CreateViewableList and CreateSelectableList.
        /// </summary>
        private void DisableChildSettings(string ChildKey)
        {
            IEnumerable<string> disableGroupSettings = _groupPickerUtil.GetDisableGroupSettings(ChildKey);
            foreach (string setting in disableGroupSettings)
            {
                ISetVal setter = _Host.GetIFindControl().FindControl(setting) as ISetVal;
                setter.SetVal(PropertyId.Command_Standard_Disable, null);
            }
        }

        /// <summary>
        /// Removal order matters: settings are cleared before the container leaves the list, then a
        /// new list instance is published so the bound view refreshes.
        /// </summary>
        private void RemovalNotice(GroupPickerChildContainer ChildToBeRemoved)
        {
            DisableChildSettings(ChildToBeRemoved.Item[0].Key);
            _UiChildren.Remove(ChildToBeRemoved);
            //Force the UI list to update by causing a property change event.
            _UiChildren = new List<GroupPickerChildContainer>(_UiChildren);
            NotifyPropertyChanged("UiChildren");

            // A group was removed, so at least one group can be added again.
            _CmdGroupPickerAddChild.CanExecute = true;
        }

        private void CmdGroupPickerAddChild()
        {
            List<string> keysOfChildrenToShow = CreateSelectableList();

            _View = new ItemsPickerPopupView(keysOfChildrenToShow, _Host.UiCulture, AddChildResults);
            _View.Open();
        }

        /// <summary>
        /// Adding is turned off once every child is shown, which counts hidden children too, so the
        /// command may stay enabled with nothing left to pick.
        /// </summary>
        private void AddChildResults(List<string> ChildrenToAdd)
        {
            AddChildrenToView(ChildrenToAdd);

            if (_UiChildren.Count == _Children.Count)
                _CmdGroupPickerAddChild.CanExecute = false;
        }

        /// <summary>
        /// Keys come from CreateSelectableList, so each should match a child; an unknown key would
        /// add null and fail in the overload below.
        /// </summary>
        private void AddChildrenToView(List<string> KeysOfChildrenToShow)
        {
            List<ConfigUiItem> childrenToShow = new List<ConfigUiItem>(KeysOfChildrenToShow.Count);

            foreach (string childKey in KeysOfChildrenToShow)
            {
                childrenToShow.Add(_Children.Find(x => x.Key == childKey));
            }

            AddChildrenToView(childrenToShow);
        }

        private void AddChildrenToView(List<ConfigUiItem> ChildrenToShow)
        {

            foreach (ConfigUiItem child in ChildrenToShow)
            {
                //Ugly way to expand groups that need to be expanded.  
                //NOTE - this causes the GUI view for each GroupPickerChildContainer to be created because they must contain child views.

                var x = child as SettingGroupUiItem;
                // Expanding here makes the container build its child views at creation.
                if (x != null)
                {
                    x.IsExpanded = true;
                }
                _UiChildren.Add(new GroupPickerChildContainer(child, RemovalNotice));
            }

            // Force the UI list to update by causing a property change event.
            _UiChildren = new List<GroupPickerChildContainer>(_UiChildren);
            NotifyPropertyChanged("UiChildren");

        }

        #region ISettingsChildren Members

        public List<ConfigUiItem> GetChildren()
        {
            return _Children;
        }
        #endregion

        #region ISettingInit Members
        public SettingsGroupDisplay GetDisplayFlags()
        {
            return SettingsGroupDisplay.kDisplayHeader;
        }
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            // The data source must be a GroupPickerUtil; any other type throws here.
            _groupPickerUtil = (GroupPickerUtil)DataSource;

            // No UI culture means there is no interactive UI, so the list is not built.
            if (Host.UiCulture != null)
            {
                //When a filter editor or when the device is not connected, this happens.
                //We want to stop here if this is the case because the ItemsPickerPopupView is related to related ok, bascally the UI.
                CreateViewableList();
            }
        }
        #endregion

        #region ISettingsUpdate Members
        /// <summary>
        /// Rebuilds the list as a side effect, but returns false so byte-level updates never reach
        /// this item.
        /// </summary>
        public bool CanDoDeviceUpdate()
        {
            //This is a filter editor thing
            if (Host.UiCulture != null)
            {
                CreateViewableList();
            }

            return false;
        }

        public void Update(byte[] Data)
        {
            throw new NotImplementedException("CanDoDeviceUpdate() method returned false. This should not be called.");
        }

        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData)
        {
            if (Host.UiCulture != null)
            {
                CreateViewableList();
            }
        }
        #endregion
    }
}
