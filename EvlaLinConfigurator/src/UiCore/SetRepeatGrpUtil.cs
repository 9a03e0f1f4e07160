/*
 * Reads a repeat group's display XML, found by Key and DisplayIndex through the base
 * SettingsSource, and turns it into what a repeat group needs: a UI host built from the
 * Configuration element, item limits, a sub-type handler, a fill strategy and the keys of its base
 * settings. The query methods fetch the XML on each call, so a change of DisplayIndex is seen by
 * the next call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

using EvlaLinConfigurator.UiCore.Settings;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Management;
using ZenteVel.ConfigSettings.Settings.Repeat;
using ZenteVel.GUI;

namespace EvlaLinConfigurator.UiCore
{
    public class SetRepeatGrpUtil : SettingsSource, IRepeatGrpUtil
    {
        private readonly UiCulture _UiSrc;



        // ~constructors    ------------------------------------------
        
        public SetRepeatGrpUtil(String Key, ConfigMng.ISettingDisplaySource DataSource, UiCulture UiSrc) : base(Key, DataSource)
        {
            _UiSrc = UiSrc;
        }  // ctor
        
        
        
        // ~methods    --------------------------------------------------------------
        
        public ICfgUiHostCons CreateHost(IFindControl IFindCtrl, Int32 HostIndex)
        {
            // The host is built over the Configuration child of the display XML.
            return ConfigMng.ConfigUiHostFactory.Create(new ConfigSource(GetConfigurationsElement()),
                                                        _UiSrc,
                                                        IFindCtrl,
                                                        HostIndex);
        }  // CreateHost
        
        public Boolean ChangeNotification(ICfgUiHostCons child)
        {
            // Only ConfigUiHost children are asked, and the result is that host's answer for its
            // own settings; any other host type yields false.
            Boolean cancel = false;

            if (child is ConfigMng.ConfigUiHost host)
                cancel = host.ChangeNotification(host.Settings);

            return cancel;
        }  // ChangeNotification
        
        
        
        // _IRepeatGrpUtil functions    ------------------------------------------
        
        public Int32 MaxNumberOfItems()
        {
            // Returns -1 when the MaxItems attribute is absent; the value is parsed with the
            // invariant culture, so non-numeric text throws instead of defaulting.
            String maxItms = ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "MaxItems");

            if (maxItms != null)
                return Convert.ToInt32(maxItms, CultureInfo.InvariantCulture);

            return -1;
        }  // MaxNumberOfItems
        
        public Int32 ItemDataSize()
        {
            // Same rules as MaxNumberOfItems, applied to the ItemDataSize attribute.
            String itemDataSz = ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "ItemDataSize");

            if (itemDataSz != null)
                return Convert.ToInt32(itemDataSz, CultureInfo.InvariantCulture);

            return -1;
        }  // ItemDataSize
        
        public String GetCompatibilityShimId()
        {
            // Null when the attribute is absent.
            return ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "CompatibilityShim");
        }  // GetCompatibilityShimId
        
        public List<String> GetBaseSettingsKeys()
        {
            // Returns null when Groups or the group element is missing, and an empty list when the
            // group has no descendants with a Key.
            var group = GetConfigurationsElement().Element("Groups");
            if (group == null)
                return null;

            XNamespace ns = "clr-namespace:EvlaLinConfigurator.UiCore;assembly=Pririlio Configurator";
            // The group element is matched by this XML namespace as well as its local name; one in
            // another namespace is not found.
            var grpXml = group.Element(ns + "SettingGroupUiItem");
            if (grpXml == null)
                return null;

            List<String> keys = new List<String>();
            // Descendants walks every depth, so keys of settings in nested groups are collected
            // too, in document order.
            foreach (var setting in grpXml.Descendants())
            {
                String key = ConfigSource.GetAttribute(setting, "Key");
                if (key != null)
                    keys.Add(key);
            }

            return keys;
        }  // GetBaseSettingsKeys
        
        public IRepeatTypeHandler GetSubTypeHandler()
        {
            IRepeatTypeHandler handler = null;
            var type = Source.GetDisplayXml(Key, DisplayIndex).Attribute("SubType");
            // Only the exact value "Positional" selects the positional handler; any other value,
            // or no attribute, gives the non-positional one.
            if (type != null && type.Value == "Positional")
                handler = new PositionalSubType();

            return handler ?? new NonPositionalSubType();
        }  // GetSubTypeHandler
        
        public IRepeatGrpFill GetFill(IFindControl ParentSource)
        {
            if (ParentSource == null)
                throw new ArgumentNullException(nameof(ParentSource));

            IRepeatGrpFill fill;

            var fillElem = Source.GetDisplayXml(Key, DisplayIndex).Element("Fill");
            if (fillElem != null && fillElem.HasElements)
            {
                // Only the first child element of Fill decides the strategy; a missing or empty
                // Fill, or an unknown first element, gives a plain static fill.
                var type = fillElem.Elements().First();
                switch (type.Name.LocalName)
                {
                    case "StaticFill":
                        fill = new StaticRepeatGroupFill(255);
                        break;
                    case "DefaultsFill":
                        // A StaticFill nested inside DefaultsFill is passed to the defaults fill
                        // as a second fill; its contents are not read.
                        if (type.HasElements && type.Element("StaticFill") != null)
                            fill = new DefaultsRepeatGroupFill(this, ParentSource, new StaticRepeatGroupFill(255));
                        else
                            fill = new DefaultsRepeatGroupFill(this, ParentSource);
                        break;
                    default:
                        fill = new StaticRepeatGroupFill(255);
                        break;
                }
            }
            else
                fill = new StaticRepeatGroupFill(255);

            return fill;
        }  // GetFill
        
        
        
        // ~helpers    ---------------------------------------------------------------
        
        private System.Xml.Linq.XElement GetConfigurationsElement()
        {
            return Source.GetDisplayXml(Key, DisplayIndex).Element("Configuration");
        }  // GetConfigurationsElement
        
    }  // SetRepeatGrpUtil
}  // EvlaLinConfigurator.UiCore
