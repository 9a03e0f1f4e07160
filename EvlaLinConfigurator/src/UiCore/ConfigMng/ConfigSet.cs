/*
 * Stores two delegates given at construction: one producing a ConfigUiItem from a name, key, XML
 * element and host instance id, and one building an ISettingSourceCommon from such an item, three
 * setting sources and a UiCulture. Nothing here invokes them; callers read them through the
 * properties.
 */
using System.Xml.Linq;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings;
using EvlaLinConfigurator.UiCore.Variables;
using EvlaLinConfigurator.UiCore.Settings;
using ZenteVel.GUI;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    /// <summary>
    /// Configuration of settings.
    /// </summary>
    public class ConfigSet
    {
        private GetConfigSetting _ConfigSet;
        private SetUtil _Util;
        public delegate ConfigUiItem GetConfigSetting(string Name, string Key, XElement Element, int HostInstId);

        public delegate ISettingSourceCommon SetUtil
            (
                ConfigUiItem Item,
                ISettingDisplaySource DisplaySource,
                ISettingKeySource KeySource,
                ISettingSenderTableSource SenderTableSource,
                UiCulture Ui
            );

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="ConfigSetting">Get setting</param>
        /// <param name="Util">set util</param>
        public ConfigSet(GetConfigSetting ConfigSet, SetUtil Util)
        {
            _ConfigSet = ConfigSet;
            _Util = Util;
        }

        /// <summary>Configuration of the config setting.</summary>
        public GetConfigSetting Setting
        {
            get { return _ConfigSet; }
            // Protected setter: only derived classes can replace the delegate after construction.
            protected set { _ConfigSet = value; }
        }

        /// <summary>Configuration of the utility behind the selected setting.</summary>
        public SetUtil Utility
        {
            get { return _Util; }
            // Same rule as Setting: only derived classes can replace this delegate.
            protected set { _Util = value; }
        }
    }
}
