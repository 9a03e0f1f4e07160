/*
 * Reads the sender configuration of the current display from XML and builds objects from it: the
 * sender type, y-value specs, unit type choices, and analog input type definitions. Each getter
 * fetches the display element again through Source.GetDisplayXml(Key, DisplayIndex), so nothing is
 * cached and results follow the current DisplayIndex. Input definitions are resolved in stages. A
 * SenderInputs/SenderInput element carries a comma-separated TypeKey list, and each key is looked
 * up through the key source. The element found there is turned into a concrete AnalogInputType
 * chosen by its element name and, for circuit inputs, its Type attribute.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.Sender.Factory;
using EvlaLinConfigurator.UiCore.Settings;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.Sender.InputType;
using ZenteVel.Utility;
using ZenteVel.Sender.YvalSpec;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Key, Source and DisplayIndex come from SettingsSource; the two extra sources are used for
    /// input type lookup and table access.
    /// </summary>
    public class SenderConfigXml : SettingsSource, ISenderFactoryConfig
    {
        /// <summary>
        /// Resolves analog input type keys to their XML group; used only by GetAnalogInputTypeXml.
        /// </summary>
        private ISettingKeySource _KeySource;
        private ISettingSenderTableSource _SenderTableSource;

        public SenderConfigXml(string Key, ISettingDisplaySource DataSource, ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource)
            : base(Key, DataSource)
        {
            _KeySource = KeySource;
            _SenderTableSource = SenderTableSource;
        }

        public ISettingSenderTableSource SenderTableAccess
        {
            get { return _SenderTableSource; }
        }
        /// <summary>
        /// Walks Display/AdditionalData/TgProData and reads BigScreenId; if any of these elements
        /// is absent the result stays 0.
        /// </summary>
        public Byte GetTgProBigDataId()
        {
            Byte BigDataId = 0;
            XElement DisplayXml = Source.GetDisplayXml(Key, DisplayIndex);

            if (DisplayXml != null)
            {
                XElement AdditionalDataXml = DisplayXml.Element("AdditionalData");
                if (AdditionalDataXml != null)
                {
                    XElement TgProDataXml = AdditionalDataXml.Element("TgProData");

                    if (TgProDataXml != null)
                    {
                        BigDataId = Convert.ToByte(ConfigSource.GetAttribute(TgProDataXml, "BigScreenId"));
                    }
                }
            }
            return BigDataId;
        }
        
        
        /// <summary>
        /// Falls back to "rSender" both when the display element is missing and when it has no
        /// SenderType attribute.
        /// </summary>
        public string GetSenderType()
        {
            string SenderType = null;
            XElement DisplayXml = Source.GetDisplayXml(Key, DisplayIndex);

            if (DisplayXml != null)
            {
                SenderType = ConfigSource.GetAttribute(DisplayXml, "SenderType");
            }
            if (SenderType != null) return SenderType;
            return "rSender";
        }

        /// <summary>
        /// Splits the EngineeringValueType attribute on commas without trimming or dropping empty
        /// entries, so positions match the raw attribute text.
        /// </summary>
        private List<string> GetEngineeringValueType()
        {
            XElement DisplayXml = Source.GetDisplayXml(Key, DisplayIndex);
            if (DisplayXml == null) return null;

            List<string> SenderOptionsKeys = ConfigSource.GetAttribute(DisplayXml, "EngineeringValueType").Split(',').ToList<string>();
            if (SenderOptionsKeys.Count >= 1) return SenderOptionsKeys;
            return null;
        }
        
        
        /// <summary>
        /// Empty entries are removed here only. For "A,,B" this returns [A, B], while the index
        /// helpers below still work on [A, "", B].
        /// </summary>
        public List<string> GetYaxisUnitType()
        {
            List<string> SenderOptionsKeys = GetEngineeringValueType();

            SenderOptionsKeys.RemoveAll(x=> string.IsNullOrEmpty(x));
            if (SenderOptionsKeys.Count >= 1) return SenderOptionsKeys;
            return null;
        }

        /// <summary>
        /// IndexOf works on the unfiltered list, so for "A,,B" the key "B" gives 2, not 1; a key
        /// not in the list gives -1.
        /// </summary>
        public Int32 GetYaxisUnitTypeAsInt(string YaxisUnitType)
        {
            List<string> SenderOptionsKeys = GetEngineeringValueType();
            return SenderOptionsKeys.IndexOf(YaxisUnitType);
        }
        
        /// <summary>
        /// Reverse of GetYaxisUnitTypeAsInt on the same unfiltered list: for "A,,B", index 2 gives
        /// "B".
        /// </summary>
        public string GetYaxisUnitTypeAsKey(int YaxisUnitType)
        {
            List<string> SenderOptionsKeys = GetEngineeringValueType();
            return SenderOptionsKeys[YaxisUnitType];
        }
        
        /// <summary>
        /// Chooses the spec class first from the Name attribute of YValSpec and otherwise from the
        /// sender type. It then applies per-value overrides from the XML.
        /// </summary>
        public SenderYValSpecs GetYValueSpecs()
        {

            SenderYValSpecs Specs = null;

            XElement DisplayXml = Source.GetDisplayXml(Key, DisplayIndex);
            XElement YValSpecs = DisplayXml.Element("YValSpec");
            XAttribute sType = YValSpecs?.Attribute("Name");
            if (sType != null)
            {
                // Matching is exact and case-sensitive; an unknown Name leaves Specs null, so the
                // sender-type fallback below decides.
                switch (sType.Value)
                {
                    case "RSenderYValSpecs":
                        Specs = new RSenderYValSpecs();
                        break;
                    case "ProSenderYValSpecs":
                        Specs = new ProSenderYValSpecs();
                        break;
                    case "ProSenderAuxYValSpecs":
                        Specs = new ProSenderAuxYValSpecs();
                        break;
                    case "TE600A118AuxYValSpec":
                        Specs = new TE600A118AuxYValSpec();
                        break;
                    case "TE600A118FixedYValSpec":
                        Specs = new TE600A118FixedYValSpec();
                        break;
                }
            }

            if (Specs == null)
            {
                var Sender = GetSenderType();
                // "gSender" deliberately leaves Specs null; any sender type not listed here also
                // leaves it null.
                if (Sender == "gSender")
                {
                    Specs = null;
                }
                else if (Sender == "proSender")
                {
                    Specs = new ProSenderYValSpecs();
                }
                else if (Sender == "rSender")
                {
                    Specs = new RSenderYValSpecs();
                }
                
            }

            if (YValSpecs != null)
            {
                // Descendants walks all nested levels, and each element's local name selects which
                // single spec in Specs gets modified.
                IEnumerable<XElement> Specifications = YValSpecs.Descendants();

                foreach (XElement El in Specifications)
                {
                    YValSpec Spec = Specs.GetSingleYValueSpecToModify(El.Name.LocalName);
                    string StartEnablingAt = ConfigSource.GetAttribute(El, "Min");
                    // Min and Offset are optional per element and are parsed with the invariant
                    // culture, so "0.5" reads as one half on any machine locale.
                    if (StartEnablingAt != null) Spec.Min = Convert.ToDouble(StartEnablingAt, new CultureInfo(""));
                    string Offset = ConfigSource.GetAttribute(El, "Offset");
                    if (Offset != null) Spec.Offset = Convert.ToDouble(Offset, new CultureInfo(""));
                }
            }

            return Specs;

        }

        public string GetNoInputSelectedKey()
        {
            return ConfigSource.GetAttribute(GetSenderInputsElement(), "NoInputSelectedKey");
        }

        /// <summary>
        /// Allows UI to check HW to see what the currently selected input type is.
        /// </summary>
        public XElement GetSelectedSenderInputElement(ZenteVel.ConfigMng.IFindControl Find)
        {
            // GetAllSenderInputElements returns null when there is nothing to scan, so an empty
            // list keeps the loop from running and the method returns null.
            foreach (XElement SenderInputElementXml in GetAllSenderInputElements() ?? new List<XElement>())
            {
                if (IsInputSelected(SenderInputElementXml, Find)) return SenderInputElementXml;
            }

            return null;
        }

        public List<XElement> GetAllSenderInputElements()
        {
            XElement DisplayXml = Source.GetDisplayXml(Key, DisplayIndex);
            if (DisplayXml == null) return null;

            // Descendants matches SenderInput elements at any depth under SenderInputs, not only
            // direct children.
            List<XElement> ElementList = (from el in DisplayXml.Element("SenderInputs").Descendants("SenderInput") select el).ToList();
            // An empty result is turned into null, so callers test for null rather than for Count
            // == 0.
            if (ElementList.Count() == 0) return null;

            return ElementList;
        }

        /// <summary>
        /// Scans every SenderInput, ignoring conditions, and returns the first input type whose
        /// DeviceKey matches.
        /// </summary>
        public AnalogInputType GetInputTypeForSender(byte DeviceKey)
        {
            foreach (XElement SenderInputElement in GetAllSenderInputElements() ?? new List<XElement>())
            {
                AnalogInputType InputDef = GetInputInfo(SenderInputElement, DeviceKey);
                if (InputDef != null) return InputDef;
            }
            return null;
        }

        /// <summary>
        /// Tries the TypeKey entries in their listed order. The DeviceKey attribute is compared as
        /// text with the byte written in invariant form, so 3 matches "3" but not "03".
        /// </summary>
        public AnalogInputType GetInputInfo(XElement SenderInputElementXml, byte DeviceKey)
        {
            List<string> AnalogInputKey = GetSenderInputTypeKey(SenderInputElementXml);
            foreach (string Key in AnalogInputKey)
            {
                XElement AnalogInputTypeXml = GetAnalogInputTypeXml(Key);
                if (ConfigSource.GetAttribute(AnalogInputTypeXml, "DeviceKey") == DeviceKey.ToString(new CultureInfo(""))) return CreateAnalogInputType(AnalogInputTypeXml);
            }
            return null;
        }

        /// <summary>
        /// Builds one AnalogInputType per TypeKey entry of the currently selected SenderInput,
        /// keeping the TypeKey order; returns null when no input is selected.
        /// </summary>
        public List<AnalogInputType> GetAllInputInfo(ZenteVel.ConfigMng.IFindControl Find)
        {
            XElement SenderInputElementXml = GetSelectedSenderInputElement(Find);
            if (SenderInputElementXml == null) return null;

            List<string> AnalogInputKeys = GetSenderInputTypeKey(SenderInputElementXml);
            List<AnalogInputType> AnalogInputTypes = new List<AnalogInputType>(AnalogInputKeys.Count);

            foreach (string Key in AnalogInputKeys)
            {
                XElement AnalogInputTypeXml = GetAnalogInputTypeXml(Key);
                AnalogInputTypes.Add(CreateAnalogInputType(AnalogInputTypeXml));
            }

            return AnalogInputTypes;
        }

        /// <summary>
        /// Public entry point for building a type from a single key; returns null when the key
        /// lookup yields no element.
        /// </summary>
        public AnalogInputType CreateAnalogInputType(string AnalogInputKey)
        {
            XElement AnalogInputTypeXml = GetAnalogInputTypeXml(AnalogInputKey);
            if (AnalogInputTypeXml == null) return null;
            return CreateAnalogInputType(AnalogInputTypeXml);
        }

        /// <summary>
        /// An input with no InputCondition counts as selected; otherwise the condition string is
        /// evaluated through Eval.Attribute, with Find used to reach controls.
        /// </summary>
        private bool IsInputSelected(XElement SenderInput, ZenteVel.ConfigMng.IFindControl Find)
        {
            if (SenderInput == null) throw new ArgumentNullException(nameof(SenderInput));

            string Condition = ConfigSource.GetAttribute(SenderInput, "InputCondition");
            
            if (Condition == null)
            {
                // The given SenderInput element has no condition, so return true
                return true;
            }

            return Eval.Attribute( Find, Condition);

            
        }

        /// <summary>
        /// Reads the attributes shared by all kinds (Key, DeviceKey, Type, ControlId), then uses
        /// the element name to choose the concrete type. An unrecognised element name gives null.
        /// </summary>
        private AnalogInputType CreateAnalogInputType(XElement AnalogInputTypeXml)
        {
            string Key = ConfigSource.GetAttribute(AnalogInputTypeXml, "Key");
            byte DeviceKey = Convert.ToByte(ConfigSource.GetAttribute(AnalogInputTypeXml, "DeviceKey"), new CultureInfo(""));
            SenderType Type = AnalogInputType.ConvertStrToSenderType(ConfigSource.GetAttribute(AnalogInputTypeXml, "Type"));
            byte ControlId = Convert.ToByte(ConfigSource.GetAttribute(AnalogInputTypeXml, "ControlId"), new CultureInfo(""));

            switch (AnalogInputTypeXml.Name.LocalName)
            {
                case "AnalogInputType":
                    return CreateCircuitAnalogInputType(AnalogInputTypeXml, Key, DeviceKey, Type, ControlId);

                case "GainTInputType":
                    double Gain = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "Gain"), new CultureInfo(""));
                    // A Gain of 0 is replaced by 1.0, so a GainTAnalogType is never built with
                    // zero gain.
                    if (Gain == 0) Gain = 1.0;
                    double MaxLowLevelXValue = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "MaxLowLevelXValue"), new CultureInfo(""));
                    return new GainTAnalogType(Key, DeviceKey, ControlId, Type, Gain, MaxLowLevelXValue);

                case "LutInputType":
                    double DefaultLowXvalue = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "MaxLowLevelXValue"), new CultureInfo(""));
                    // LutX and LutY are split into parallel arrays; entry i of LutX pairs with
                    // entry i of LutY.
                    string[] XLutValuesStr = ConfigSource.GetAttribute(AnalogInputTypeXml, "LutX").Split(',');
                    string[] YLutValuesStr = ConfigSource.GetAttribute(AnalogInputTypeXml, "LutY").Split(',');

                    return new LutAnalogType(Key, DeviceKey, ControlId, Type, DefaultLowXvalue, Numbers.ConvertToDbl(XLutValuesStr), Numbers.ConvertToDbl(YLutValuesStr));
            }
            return null;
        }

        /// <summary>
        /// Gain, AdcCount and AdcRef are common to every circuit kind; the extra attributes read
        /// depend on the sender type, and any type other than the three handled gives null.
        /// </summary>
        private AnalogInputType CreateCircuitAnalogInputType(XElement AnalogInputTypeXml, string Key, byte DeviceKey,
                                                                SenderType Type, byte ControlId)
        {
            double Gain;
            double AdcCount;
            double AdcRef;

            Gain = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "Gain"), new CultureInfo(""));
            AdcCount = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "AdcCount"), new CultureInfo(""));
            AdcRef = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "AdcRef"), new CultureInfo(""));

            switch (Type)
            {
                case SenderType.Resistance:
                    double SourceVoltage = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "SourceVoltage"), new CultureInfo(""));
                    double PullupResistance = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "PullupResistance"), new CultureInfo(""));
                    string GainStr = ConfigSource.GetAttribute(AnalogInputTypeXml, "GainLoad");
                    // GainLoad is optional: a missing or empty attribute gives a null double?
                    // rather than 0.
                    double? tGainLoad = string.IsNullOrEmpty(GainStr) ? default(double?) : Convert.ToDouble(GainStr, new CultureInfo(""));
                    return CircuitAnalogType.CreateResistance(Key, DeviceKey, ControlId, Gain, AdcCount, AdcRef, SourceVoltage, PullupResistance, tGainLoad);
                case SenderType.Voltage:
                    return CircuitAnalogType.CreateVoltage(Key, DeviceKey, ControlId, Gain, AdcCount, AdcRef);
                case SenderType.Current:
                    double ResistorValue = Convert.ToDouble(ConfigSource.GetAttribute(AnalogInputTypeXml, "Resistor"), new CultureInfo(""));
                    // External is parsed with Convert.ToBoolean, so the attribute must read "True"
                    // or "False" (any letter case).
                    bool ExternalResistor = Convert.ToBoolean(ConfigSource.GetAttribute(AnalogInputTypeXml, "External"), new CultureInfo(""));
                    return CircuitAnalogType.CreateCurrent(Key, DeviceKey, ControlId, Gain, AdcCount, AdcRef, ResistorValue, ExternalResistor);
            }
            return null;
        }

        /// <summary>
        /// The key source returns a group element, and its first child element is taken as the
        /// input type definition.
        /// </summary>
        private XElement GetAnalogInputTypeXml(string AnalogInputTypeKey)
        {
            var Group = _KeySource.GetKeyXml(AnalogInputTypeKey);
            return Group.Elements().First();
        }

        /// <summary>
        /// Returns null when the SenderInput has no TypeKey attribute; otherwise one entry per
        /// comma-separated key, untrimmed.
        /// </summary>
        private List<string> GetSenderInputTypeKey(XElement SenderInputElementXml)
        {
            string KeyStr = ConfigSource.GetAttribute(SenderInputElementXml, "TypeKey");
            if (KeyStr == null) return null;
            return new List<string>(KeyStr.Split(','));
        }

        private XElement GetSenderInputsElement()
        {
            XElement DisplayXml = Source.GetDisplayXml(Key, DisplayIndex);
            if (DisplayXml == null) return null;
            return DisplayXml.Element("SenderInputs");
        }

    }
}
