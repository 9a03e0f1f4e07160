using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.Settings;
using ZenteVel.ConfigSettings.Settings.Number;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Source of a number setting's display: ranges and steps, format, default, units and the
    /// raw-to-value gain and offset, read from the attributes of the current display element.
    /// Numbers in the XML use the invariant culture.
    /// </summary>
    public class SetNumUtilityBase : SettingsSource
    {
        public SetNumUtilityBase(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        protected string GetDisplayAttribute(string Name)
        {
            return ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), Name);
        }

        /// <summary>
        /// One entry per &lt;Mmi Min Max Increment/&gt; child, in document order (ascending ranges).
        /// </summary>
        public MmiEntry[] GetMmiEntries()
        {
            XElement Display = Source.GetDisplayXml(Key, DisplayIndex);
            if (Display == null)
            {
                return null;
            }
            List<MmiEntry> Entries = new List<MmiEntry>();
            foreach (XElement Mmi in Display.Elements("Mmi"))
            {
                Entries.Add(new MmiEntry
                {
                    Min = Convert.ToDecimal(ConfigSource.GetAttribute(Mmi, "Min"), CultureInfo.InvariantCulture),
                    Max = Convert.ToDecimal(ConfigSource.GetAttribute(Mmi, "Max"), CultureInfo.InvariantCulture),
                    Increment = Convert.ToDecimal(ConfigSource.GetAttribute(Mmi, "Increment"), CultureInfo.InvariantCulture),
                });
            }
            return Entries.ToArray();
        }

        /// <summary>
        /// A .NET number format such as "0.0"; null shows the plain number.
        /// </summary>
        public string GetFormatString()
        {
            return GetDisplayAttribute("Format");
        }

        public string GetGain()
        {
            return GetDisplayAttribute("Gain") ?? "1";
        }

        public string GetOffset()
        {
            return GetDisplayAttribute("Offset") ?? "0";
        }

        /// <summary>
        /// Digits the device value is rounded to: the Decimals attribute, else the decimals of
        /// the format.
        /// </summary>
        public int GetNumOfDecimals()
        {
            string Decimals = GetDisplayAttribute("Decimals");
            if (Decimals != null)
            {
                return Convert.ToInt32(Decimals, CultureInfo.InvariantCulture);
            }
            string Format = GetFormatString();
            int Point = (Format == null) ? -1 : Format.IndexOf('.');
            return (Point < 0) ? 0 : Format.Length - Point - 1;
        }

        /// <summary>
        /// The Default attribute, else the lowest value of the ranges.
        /// </summary>
        public decimal GetSettingNumberDefaultValue()
        {
            string Default = GetDisplayAttribute("Default");
            if (Default != null)
            {
                return Convert.ToDecimal(Default, CultureInfo.InvariantCulture);
            }
            MmiEntry[] Mmi = GetMmiEntries();
            return ((Mmi == null) || (Mmi.Length == 0)) ? 0 : Mmi[0].Min;
        }

        /// <summary>
        /// Unit name known to UnitConverter, or null for a number without units.
        /// </summary>
        public string GetSettingNumberInternalUnits()
        {
            string Units = GetDisplayAttribute("Units");
            return string.IsNullOrEmpty(Units) ? null : Units;
        }

        public decimal? GetDisabledValue()
        {
            string Disabled = GetDisabledValStr();
            if (Disabled == null)
            {
                return null;
            }
            return Convert.ToDecimal(Disabled, CultureInfo.InvariantCulture);
        }
    }
}
