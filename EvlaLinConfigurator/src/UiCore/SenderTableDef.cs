/*
 * Picks the sender tables from the table source that fit the supported input types and the chosen
 * y unit type, and builds a processed SenderTable from each one. Create runs the filtering once,
 * at construction, and FilteredSenderTables returns that stored list. For each table element,
 * IsMatch decides whether it qualifies. CreateTable then picks its SenderDef, parses the value
 * pairs, applies the y-value specs and drops tables that end up invalid. Tables that fail are
 * skipped, and source order is kept.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using ZenteVel.Sender.InputType;
using ZenteVel.Utility;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Sender.Table;
using EvlaLinConfigurator.UiCore.ConfigMng;
using System.Globalization;

namespace EvlaLinConfigurator.UiCore
{
    public class SenderTableDef
    {
        /// <summary>
        /// Upper limit on point pairs per table; a table with 16 comma-separated Xvals is rejected.
        /// </summary>
        private const int MAX_PAIRS = 15;

        private ISettingSenderTableSource _SenderTableSource;
        private string _YvalUnitType;
        List<AnalogInputType> _SupportedInputTypes;
        private SenderYValSpecs _YValSpecs;

        private List<SenderTable> _FilteredSenderTables;   // This has the sender to service as a container for the data while we embellish it and filter it

        internal static SenderTableDef Create(ISettingSenderTableSource SenderTableSource, string YvalUnitType, List<AnalogInputType> SupportedInputTypes, SenderYValSpecs YValSpecs)
        {
            SenderTableDef Def = new SenderTableDef(SenderTableSource, YvalUnitType, SupportedInputTypes, YValSpecs);
            Def._FilteredSenderTables = Def.GetFilteredTables();
            return Def;
        }
        
        /// <summary>
        /// Exact, case-sensitive match; any other text, including null, maps to SenderType.Invalid.
        /// </summary>
        internal static SenderType ConvertSenderTypeStr(string Type)
        {
            switch (Type)
            {
                case "Resistance": return SenderType.Resistance;
                case "Voltage": return SenderType.Voltage;
                case "Current": return SenderType.Current;
            };
            return SenderType.Invalid;
        }
        private SenderTableDef(ISettingSenderTableSource SenderTableSource, string YvalUnitType, List<AnalogInputType> SupportedInputTypes, SenderYValSpecs YValSpecs )
        {
            _SenderTableSource = SenderTableSource;
            _YvalUnitType = YvalUnitType;
            _SupportedInputTypes = SupportedInputTypes;
            _YValSpecs = YValSpecs;
        }

        internal List<SenderTable> FilteredSenderTables
        {
            get
            {
                return _FilteredSenderTables;
            }
        }

        /// <summary>
        /// Keeps the order of GetAllSenderElements and skips tables that do not match or that
        /// CreateTable rejects.
        /// </summary>
        private List<SenderTable> GetFilteredTables()
        {
            List<SenderTable> SenderTables = new List<SenderTable>();

            foreach (XElement TableXml in _SenderTableSource.GetAllSenderElements())
            {
                if (IsMatch(TableXml))
                {
                    SenderTable Table = CreateTable(TableXml);
                    if (Table != null) SenderTables.Add(Table);
                }
            }

            return SenderTables;

        }

        

        private SenderTable CreateTable(XElement SenderTableXml)
        {
            SenderType SenderType = ConvertSenderTypeStr(ConfigSource.GetAttribute(SenderTableXml, "SenderType"));
            string YvalUnitType = ConfigSource.GetAttribute(SenderTableXml, "YvalUnitType");

            XElement SenderDefXml;
            // Only the exact string "True" marks a fixed table. Fixed tables use the SenderDef
            // matching a supported input type; others use the first SenderDef child.
            if (ConfigSource.GetAttribute(SenderTableXml, "Fixed") == "True")
            {
                SenderDefXml = GetSenderDef(SenderTableXml, _SupportedInputTypes);
            }
            else
            {
                SenderDefXml = SenderTableXml.Element("SenderDef");
            }

            string XvalUnit = ConfigSource.GetAttribute(SenderDefXml, "XvalUnits");
            string YvalUnit = ConfigSource.GetAttribute(SenderDefXml, "YvalUnits");
            string[] XvalsStr = ConfigSource.GetAttribute(SenderDefXml, "Xvals").Split(',');
            string[] YvalsStr = ConfigSource.GetAttribute(SenderDefXml, "Yvals").Split(',');
            // The pair count comes from Xvals alone.
            Int32 NumPairs = XvalsStr.Length;
            
            // Find out how many pairs of data are getting setup to transfer according to the schema translation.  If the number is greater than the 
            // max pairs we're allowed to send, we have to abort.

            if (NumPairs > MAX_PAIRS) return null;

            var Table = new SenderTable(SenderType, YvalUnitType, XvalUnit, YvalUnit,
                                   Numbers.ConvertToDbl(XvalsStr), Numbers.ConvertToDbl(YvalsStr), NumPairs, _SupportedInputTypes);

            // Processing with the y-value specs happens before the validity check, so a table can
            // become invalid through the specs and then be dropped.
            Table.Process(_YValSpecs);
            if (!Table.IsValid) return null;

            // Key and device key are set only on tables that passed validation.
            Table.Key = ConfigSource.GetAttribute(SenderTableXml, "Key");
            Table.sDeviceKey = Convert.ToInt32(ConfigSource.GetAttribute(SenderTableXml, "DeviceKey"), new CultureInfo(""));

            return Table;
        }

        /// <summary>
        /// All three conditions must hold: the sender type is supported by some input, the
        /// YvalUnitType equals the selected one, and a fixed table has a SenderDef that fits an
        /// input.
        /// </summary>
        private bool IsMatch(XElement SenderTableXml)
        {
            if (_SupportedInputTypes.FindIndex(x => x.InputType == ConvertSenderTypeStr(ConfigSource.GetAttribute(SenderTableXml, "SenderType"))) == -1)
            {
                //Not same as one of the supported ones by any of the inputs so skip.
                return false;
            }
            if (ConfigSource.GetAttribute(SenderTableXml, "YvalUnitType") != _YvalUnitType)
            {
                //Not same as the selected YvalUnitType so skip.
                return false;
            }
            if (ConfigSource.GetAttribute(SenderTableXml, "Fixed") == "True")
            { //If fixed then there has to be a senderdef element that matches at least one SenderInput otherwise it can't be used.  
                if (GetSenderDef(SenderTableXml, _SupportedInputTypes) == null) return false;
            }

            return true;
        }

        /// <summary>
        /// The outer loop runs over SenderDefs, so document order decides. With SenderDefs for keys
        /// B then A and supported types [A, B], the one for B is returned.
        /// </summary>
        private XElement GetSenderDef(XElement SenderTableXml, List<AnalogInputType> SupportedInputTypes)
        {
            List<XElement> SenderDefXmlList = GetAllSenderDefs(SenderTableXml);
            if (SenderDefXmlList == null || SenderDefXmlList.Count == 0) return null;

            // Pick out the first SenderDef that matches with the given SenderInputTypes and return that.
            foreach (XElement SenderDefXml in SenderDefXmlList)
            {
                foreach (AnalogInputType InputType in SupportedInputTypes)
                {
                    if (InputType.Key == ConfigSource.GetAttribute(SenderDefXml, "AnalogInputType")) return SenderDefXml;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns null instead of an empty list when the table has no SenderDef children.
        /// </summary>
        private List<XElement> GetAllSenderDefs(XElement SenderTableXml)
        {
            IEnumerable<XElement> SenderDefXmlList = SenderTableXml.Elements("SenderDef");
            if (SenderDefXmlList.Count() == 0) return null;

            return new List<XElement>(SenderDefXmlList);
        }
    }
}
