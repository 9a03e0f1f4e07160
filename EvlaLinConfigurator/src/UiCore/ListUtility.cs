/*
 * Reads list-setting options from the display XML that the inherited source returns for this Key
 * and DisplayIndex. Each getter fetches the XML anew and falls back to a fixed default when the
 * element or attribute is absent: Type and BlockSize default to 1, MaxItems to 0 and ListConst to
 * -1. Numbers are parsed with the invariant culture, except ListConst, which uses the current
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.Settings;
using ZenteVel.DataHandlers;

namespace EvlaLinConfigurator.UiCore
{
    public class ListUtility : SettingsSource
    {
        private ISettingKeySource _KeySource;

        public ListUtility(string Key, ISettingDisplaySource DataSource, ISettingKeySource KeySource)
            : base(Key, DataSource)
        {
            _KeySource = KeySource;
        }


        public string GetDisabledListItem()
        {
            return GetDisabledValStr();
        }

        public ModifySetListVal GetModifyList()
        {
            XElement xml = Source.GetDisplayXml(Key, DisplayIndex);
            // The raw ModifyList attribute string is handed to ModifySetListVal as it is.
            return new ModifySetListVal(ConfigSource.GetAttribute(xml, "ModifyList"));
        }

        public List<string> GetEnabledDefaultSel()
        {
            List<string> list = new List<string>();

            XElement xml = Source.GetDisplayXml(Key, DisplayIndex);

            if (xml == null)
            {
                return list;
            }

            XAttribute attr = xml.Attribute("EnabledDefaultSelection");

            if (attr == null)
            {
                return list;
            }

            // An empty attribute returns an empty list here, rather than the single empty-string
            // entry that Split would give.
            if (string.IsNullOrEmpty(attr.Value))
            {
                return list;
            }

            // Splits on commas without trimming: "A,B" gives A and B, while "A, B" gives A and "
            // B".
            list.AddRange(attr.Value.Split(','));

            return list;
        }

        public string GetSelectionListKey()
        {
            XElement xml = Source.GetDisplayXml(Key, DisplayIndex);

            // With no display XML there is no key, so null is returned.
            if (xml == null)
            {
                return null;
            }

            return xml.Attribute("SelectionListKey").Value;
        }

        public int GetListType()
        {
            XElement xml = Source.GetDisplayXml(Key, DisplayIndex);

            if (xml == null)
            {
                return 1;
            }

            string type = ConfigSource.GetAttribute(xml, "Type");
            if (type == null)
            {
                return 1;
            }

            // new CultureInfo(String.Empty) is the invariant culture, so parsing does not follow
            // the user's regional settings.
            return Convert.ToInt32(type, new CultureInfo(String.Empty));
        }

        public int GetMaxItems()
        {
            XElement xml = Source.GetDisplayXml(Key, DisplayIndex);

            if (xml == null)
            {
                return 0;
            }

            string maxItems = ConfigSource.GetAttribute(xml, "MaxItems");

            if (maxItems == null)
            {
                return 0;
            }

            return Convert.ToInt32(maxItems, new CultureInfo(String.Empty));
        }

        public int GetBlockSize()
        {
            XElement xml = Source.GetDisplayXml(Key, DisplayIndex);

            if (xml == null)
            {
                return 1;
            }

            string type = ConfigSource.GetAttribute(xml, "BlockSize");
            if (type == null)
            {
                return 1;
            }

            return Convert.ToInt32(type, new CultureInfo(""));
        }

        public int GetListConst()
        {
            XElement xml = Source.GetDisplayXml(Key, DisplayIndex);
            // The XML is passed on to GetAttribute without a null check here.
            string value = ConfigSource.GetAttribute(xml, "ListConst");
            if (value == null)
            {
                return -1;
            }

            return Convert.ToInt32(value);
        }
    }
}
