using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.Settings;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Source of a group picker: for each child group, the settings that switch it on, read from
    /// &lt;Group Key="childGroupKey" Settings="k1,k2"/&gt; children of the display element.
    /// </summary>
    public class GroupPickerUtil : SettingsSource
    {
        public GroupPickerUtil(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        /// <summary>
        /// Keys of the settings that enable the group; empty when the group has none.
        /// </summary>
        public IEnumerable<string> GetDisableGroupSettings(string GroupKey)
        {
            XElement Display = Source.GetDisplayXml(Key, DisplayIndex);
            XElement Group = (Display == null) ? null
                : Display.Elements("Group").FirstOrDefault(g => ConfigSource.GetAttribute(g, "Key") == GroupKey);
            string Settings = ConfigSource.GetAttribute(Group, "Settings");
            if (string.IsNullOrEmpty(Settings))
            {
                return new string[0];
            }
            return Settings.Split(',').Select(s => s.Trim());
        }
    }
}
