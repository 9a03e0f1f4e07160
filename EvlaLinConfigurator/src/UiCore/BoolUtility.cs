/*
 * Reads a boolean setting's display metadata from XML: whether it starts enabled, the key for each
 * of its two options, and the value stored for each. All three readers fetch the element for the
 * current Key and DisplayIndex through Source.
 */
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.Settings;
using ZenteVel.ConfigSettings.Settings.Bool;
using System;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore
{
    public class BoolUtility : SettingsSource, IBoolUtility
    {
        public BoolUtility(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {

        }


        public bool GetDefaultEnabledSel()
        {
            bool value = false;
           
                XElement ele = Source.GetDisplayXml(Key, DisplayIndex);
            // Only the exact string "True" gives true; any other value gives false.
            if (ConfigSource.GetAttribute(ele, "EnabledDefaultValue") == "True")
            {
                value = true;
            }

            return value;
        }

        public string GetOptionKey(bool option)
        {
            string value = null;
            XElement ele = Source.GetDisplayXml(Key, DisplayIndex);
            if (ele != null)
            {
                // false maps to the first option and true to the second, matching
                // GetBoolStoreValue.
                if (!option)
                {
                    value = ele.Attribute("Option1Key").Value;
                }
                else
                {
                    value = ele.Attribute("Option2Key").Value;
                }
            }

            return value;
        }

        public string GetBoolStoreValue(bool last)
        {
            string value = null;
            XElement ele = Source.GetDisplayXml(Key, DisplayIndex);
            if (ele != null)
            {
                if (last)
                {
                    value = ConfigSource.GetAttribute(ele, "Option2Val");
                }
                else
                {
                    value = ConfigSource.GetAttribute(ele, "Option1Val");
                }

                // A missing value attribute falls back to "1" for the true option, while the false
                // option returns null.
                if (value == null)
                {
                    if (last)
                    {
                        value = "1";
                    }
                    else
                    {
                        value = null;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Only forwards to the base method; `new` hides the base member for callers holding a
        /// BoolUtility reference.
        /// </summary>
        public new void UpdateDisplayIndex(string index)
        {
            base.UpdateDisplayIndex(index);
        }
    }
}
