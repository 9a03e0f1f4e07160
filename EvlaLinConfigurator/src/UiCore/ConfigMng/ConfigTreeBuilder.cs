/*
 * Builds a tree of setting objects while a visitor walks configuration XML. VisitStarted must come
 * first, because it stores the sources that later calls hand to the utility factories. For each
 * element, GroupStarted or Visit looks up its name in ConfigSetDic, builds the setting and its
 * utility, and calls Init with the host, the parent and the utility when the setting is
 * ISettingInit. The setting is then added as a child of the group on top of a stack. GroupStarted
 * pushes new groups and GroupEnded pops them. Tree hands out the root only once a single entry
 * remains.
 */
using System.Xml.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.GUI;
using System.Collections;
using ZenteVel.ConfigSettings.Settings;
using EvlaLinConfigurator.UiCore.Settings;
using System.Collections.Generic;
using ZenteVel.Units;
using ZenteVel.Memory.Setting;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings.Constant;
using ZenteVel.ConfigSettings.Settings.Scheduler;
using ZenteVel.ConfigSettings.Settings.Geolocation;
using ZenteVel.ConfigSettings.Settings.TimeZone;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public class ConfigTreeBuilder : IVistConfigSource
    {
        private ISettingDisplaySource _DisplaySource;
        private ISettingKeySource _KeySource;
        private ISettingSenderTableSource _SenderTableSource;
        private IConfigUiHost _Host;
        private int _HostIdInstance = ConfigUiHost.NoInstanceId;
        /// <summary>
        /// Holds the currently open groups as untyped objects, with the root at the bottom; 3 is
        /// only the starting capacity.
        /// </summary>
        private Stack _SetGrpHierarchy = new Stack(3);
        /// <summary>
        /// Stays null when the two-argument constructor is used, so SetRepeatGrpUtil and
        /// SetTimeZoneUtil then receive a null culture.
        /// </summary>
        private UiCulture _Ui;
  
        public ConfigTreeBuilder(IConfigUiHost Host, int HostInstance)
        {
            _Host = Host;
            _HostIdInstance = HostInstance; 
        }

        public ConfigTreeBuilder(IConfigUiHost Host, int HostInstance, UiCulture Ui)
        {
            _Host = Host;
            _HostIdInstance = HostInstance;
            _Ui = Ui;
        }

        /// <summary>
        /// Is null before any group starts and while nested groups are still open.
        /// </summary>
        public SettingGroupUiItem Tree => (SettingGroupUiItem)(_SetGrpHierarchy.Count == 1 ? _SetGrpHierarchy.Peek() : null);

        /// <summary>
        /// ConfigInfo is not kept; only the three sources are stored.
        /// </summary>
        public void VisitStarted(ConfigXmlInfo ConfigInfo, ISettingDisplaySource DisplaySource, ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource)
        {
            _DisplaySource = DisplaySource; _KeySource = KeySource;
            _SenderTableSource = SenderTableSource;
        }

        /// <summary>
        /// The return value says whether to descend into the element's children: true for every
        /// name except IndexIfCond.
        /// </summary>
        public bool GroupStarted(string Name, string Key, XElement Element)
        {
            var SetInit = ConfigSetDic.GetConfSetInitMethods(Name);
            var ConfigSettingWithin = SetInit.Setting(Name, Key, Element, _HostIdInstance);

            if (ConfigSettingWithin is not null)
            {
                // The utility is built before Init because Init takes it. The cast below throws if
                // the utility does not implement ISettingSourceCommon.
                object Util = SetInit.Utility(ConfigSettingWithin, _DisplaySource, _KeySource, _SenderTableSource, _Ui);
                if (ConfigSettingWithin is ISettingInit SettingInit)
                {
                    // The first group has no parent, so it gets null.
                    var CurrentCfgGroup = _SetGrpHierarchy.Count > 0 ? (ConfigUiItem)_SetGrpHierarchy.Peek() : null;
                    SettingInit.Init(_Host, CurrentCfgGroup, (ISettingSourceCommon)Util);
                }

                if (_SetGrpHierarchy.Count > 0)
                {
                    ((ISettingsChildren)_SetGrpHierarchy.Peek()).GetChildren().Add(ConfigSettingWithin);
                }

                // IndexIfCond is linked as a child but not pushed, so elements after it still
                // attach to the enclosing group.
                if (Name != nameof(IndexIfCond))
                {
                    _SetGrpHierarchy.Push(ConfigSettingWithin);
                }
            }

            if (Name != nameof(IndexIfCond))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles leaf elements. Peek throws InvalidOperationException if no group has been
        /// started yet. Unlike GroupStarted, the utility is built only when the setting is
        /// ISettingInit.
        /// </summary>
        public void Visit(string Name, string Key, XElement Element)
        {
            var SetInit = ConfigSetDic.GetConfSetInitMethods(Name);
            var ConfigSettingWithin = SetInit.Setting(Name, Key, Element, _HostIdInstance);

            if (ConfigSettingWithin is not null)
            {
                if (ConfigSettingWithin is ISettingInit SettingInit)
                {
                    object Util = SetInit.Utility(ConfigSettingWithin, _DisplaySource, _KeySource, _SenderTableSource, _Ui);
                    SettingInit.Init(_Host, (ConfigUiItem)_SetGrpHierarchy.Peek(), (ISettingSourceCommon)Util);
                }
                ((ISettingsChildren)_SetGrpHierarchy.Peek()).GetChildren().Add(ConfigSettingWithin);
            }
        }

        /// <summary>
        /// The root is never popped, so Tree can still return it after the last group ends. A
        /// closing element for IndexIfCond, which was never pushed, pops nothing.
        /// </summary>
        public void GroupEnded(string Name, string Key, XElement Element)
        {
            // Trace: the root push gives 1, a child group push gives 2, its end pops back to 1,
            // and the root's own end leaves 1.
            if (_SetGrpHierarchy.Count > 1 && Name != nameof(IndexIfCond))
            {
                _SetGrpHierarchy.Pop();
            }
        }

        public void VisitEnded(){ }

    }
}
