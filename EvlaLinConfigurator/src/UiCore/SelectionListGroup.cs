/*
 * Keeps a static registry of selection list groups, each tied to a host and holding SelectionList
 * objects. Setup code adds groups through Add. When a SettingList registers, FindParentGroup walks
 * from the list's host up through its parents to the nearest group defining the list's selection
 * key. The matching SelectionList then gains that SettingList as a member. Groups must be added
 * before lists register, or Register finds nothing.
 */
using System.Collections.Generic;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigMng;

namespace EvlaLinConfigurator.UiCore
{
    public class SelectionListGroup
    {
        private readonly IConfigUiHostH _Host;
        private readonly List<SelectionList> _SelectionTypes = new List<SelectionList>();
        /// <summary>
        /// Static and shared by all instances; nothing in this class removes entries.
        /// </summary>
        private static readonly List<SelectionListGroup> _SelGroup = new List<SelectionListGroup>();

        public SelectionListGroup(IConfigUiHostH Host) {
            _Host = Host;
        }

        public List<SelectionList> SelectionTypes {
            get { return _SelectionTypes; }
        }

        public static void Add(SelectionListGroup Group) {
            _SelGroup.Add(Group);
        }

        internal static SelectionList Register(SettingList SetList) {
            // Returns null when the list has no selection list key, no group on its host chain
            // defines the key, or that group holds no list with the key.
            string key = SetList.ListUtil.GetSelectionListKey();
            if (key == null) return null;
            SelectionListGroup grp = FindParentGroup(SetList.Host, key);

            if (grp == null) return null;
            foreach (SelectionList selLst in grp.SelectionTypes) {
                if (selLst.Key.Equals(key, System.StringComparison.Ordinal)) {
                    if (selLst.Members.IndexOf(SetList) == -1)
                        selLst.Members.Add(SetList);
                    return selLst;
                }
            }

            return null;
        }

        private static SelectionListGroup FindParentGroup(IConfigUiHost HostToMatch, string SettingListKey) {
            // These checks only log an assert; they do not return or throw themselves.
            if (HostToMatch == null) ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Assert, 0, "SelectionListGroup>FindParentGroup: HostToMatch argument is null");
            if (SettingListKey == null) ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Assert, 0, "SelectionListGroup>FindParentGroup: SettingListKey argument is null");
            if (_SelGroup.Count == 0) {
                ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Warning, 0, "SelectionListGroup>FindParentGroup: selection group is empty.");
                return null;
            }

            SelectionListGroup match = null;
            if(_SelGroup[0]._Host == null) ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Assert, 0, "SelectionListGroup>FindParentGroup: _SelGroup[0]._Host cannot be null.");
            // The first group's host supplies, through GetHostH, the IConfigUiHostH from which the
            // search starts.
            IConfigUiHostH currentHost = _SelGroup[0]._Host.GetHostH(HostToMatch);
            if (currentHost == null) ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Assert, 0, "SelectionListGroup>FindParentGroup: currentHost cannot be null.");
            // The search covers the starting host first, then each parent. With host H whose
            // parent is P, and key "X" defined only by a group matching P, the pass for H finds
            // nothing and the pass for P returns that group. Within one pass, the earliest added
            // group wins.
            do {
                foreach (SelectionListGroup selGrp in _SelGroup) {
                    if(selGrp._Host == null) ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Assert, 0, "SelectionListGroup>FindParentGroup: selGrp._Host cannot be null.");
                    if (selGrp._Host.IsMatch(currentHost)) {
                        if(selGrp._SelectionTypes == null) ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Assert, 0, "SelectionListGroup>FindParentGroup: selGrp._SelectionTypes cannot be null.");
                        foreach (SelectionList list in selGrp._SelectionTypes) {
                            if (list.Key == null) ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Assert, 0, "SelectionListGroup>FindParentGroup: list.Key cannot be null.");
                            if (list.Key == SettingListKey) {
                                match = selGrp;
                                break; // break out of the for-each loop.
                            }
                        }
                        if (match != null) break;
                    }
                }
                currentHost = currentHost.GetParent();
            } while (currentHost != null && match == null);
            return match;
        }
    }
}
