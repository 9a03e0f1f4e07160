/*
 * One entry in a list of repeated setting groups. It keeps its position, its owning parent and the
 * host. View reads the host's settings tree on every get, and the delete command asks the parent
 * to remove this entry. Position notifies listeners only when the value actually changes.
 */
using System.Collections.Generic;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings
{
    public class SettingRepeatGroupItem : ViewBase
    {
        readonly Repeat.ISetRepeatParent _Parent;
        readonly Management.ICfgUiHostCons _Host;
        readonly Command _CDeleteGroupSettingsItem;
        int _Position;

        public SettingRepeatGroupItem(Repeat.ISetRepeatParent Parent, Management.ICfgUiHostCons Host, int Position)
        {
            _Parent = Parent;
            _Host = Host;
            _Position = Position;
            _CDeleteGroupSettingsItem = new Command(CmdDeleteGroupSettingsItem, true);
        }

        public List<ConfigSettings.Settings.ConfigUiItem> View
        {
            // Read from the host on every get, so the entry does not hold a tree of its own.
            get { return _Host.SettingsTree; }
        }

        public Management.ICfgUiHostCons Host
        {
            get { return _Host; }
        }

        public int Position
        {
            get { return _Position; }
            set
            {
                if (_Position != value)
                {
                    _Position = value;
                    NotifyPropertyChanged("Position");
                }
            }
        }

        public Command CDeleteGroupSettingsItem
        {
            get { return _CDeleteGroupSettingsItem; }
        }

        void CmdDeleteGroupSettingsItem()
        {
            // Removal is left to the parent, which receives this entry itself.
            _Parent.Remove(this);
        }
    }
}
