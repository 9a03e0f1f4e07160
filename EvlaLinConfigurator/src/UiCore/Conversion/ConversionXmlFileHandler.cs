/*
 * Reads conversion data files stored as XML and turns them into conversion objects: a header from
 * the root's Key, Version and MemoryMap attributes, a single condition from the Condition element,
 * and a list of converters from the children of the Convert element. Each public method parses the
 * whole stream again with XElement.Load. GetCondition and GetConverters first rewind the stream to
 * position 0, so they can follow GetHeader on the same stream, while GetHeader reads from wherever
 * the stream stands. Structural problems raise FileFormatException, whereas converter elements
 * with unknown names are skipped.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.DataHandlers;
using EvlaLinConfigurator.UiCore.Variables;
using ZenteVel.Conversion;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.Package.Conversion;
using ZenteVel.Versioning;

namespace EvlaLinConfigurator.UiCore.Conversion
{
    /// <summary>
    /// Class that can get conversion information from data files
    /// </summary>
    public class ConversionXmlFileHandler : IConversionFileHandler
    {
        #region Private

        /// <summary>Reads condition from a single dataFile Element</summary>
        /// <param name="DataFileXml">datafile element</param>
        /// <returns>conversion condition</returns>
        private ConversionCondition GetCondition(XElement DataFileXml)
        {
            // The Condition element must be a direct child of the element passed in; a missing one
            // stops parsing with FileFormatException.
            XElement? ConditionXml = DataFileXml.Element("Condition");
            if (ConditionXml == null)
            {
                throw new FileFormatException("Condition does not exist.");
            }
            var conditions = ConditionXml.Elements().ToList();
            // Exactly one child is allowed, so an empty Condition element and one holding two
            // conditions both throw.
            if (conditions.Count == 0 || conditions.Count > 1)
            {
                throw new FileFormatException("Wrong number of conditions.");
            }

            // Dispatch uses the local name, so a namespace on the element does not change which
            // builder runs; any other name throws.
            switch (conditions[0].Name.LocalName)
            {
                case "StandardCondition":
                    {
                        return CreateStandardCondition(conditions[0]);
                    }

                case "DeviceCondition":
                    {
                        return CreateDeviceCondition(conditions[0]);
                    }

                default:
                    throw new FileFormatException("Unknown condition");
            }
        }

        /// <summary>Creates standard condition from children element
        /// of the condition Element</summary>
        /// <param name="ConditionXml">  condition Xml</param>
        /// <returns>standard condition</returns>
        private StandardCondition CreateStandardCondition(XElement ConditionXml)
        {
            // ToMemMapVer is a comma-separated list, for example "1.2,1.3" yields two FwVersion
            // objects; the pieces are not trimmed, so spaces around commas are passed on to
            // FwVersion.
            string[] fwstrings = ConfigSource.GetAttribute(ConditionXml,
                "ToMemMapVer").Split(new char[] { ',' });

            // Capacity is set to the piece count, which is at least one because Split always
            // returns one element or more.
            var versions = new List<FwVersion>(fwstrings.Count<string>());
            foreach (string s in fwstrings)
            {
                versions.Add(new FwVersion(s));
            }
            string toVersionCond = ConfigSource.GetAttribute(ConditionXml, "ToMemMapVerCond");
            ToMemMapVersionCondition TMMverCond;

            // Matching is exact and case-sensitive, so a value such as "equal" falls to the
            // default and throws FileFormatException.
            switch (toVersionCond)
            {
                case "Equal":
                    TMMverCond = ToMemMapVersionCondition.Equal;
                    break;
                case "NotEqual":
                    TMMverCond = ToMemMapVersionCondition.NotEqual;
                    break;
                case "GreaterOrEqual":
                    TMMverCond = ToMemMapVersionCondition.GreaterOrEqual;
                    break;
                case "Greater":
                    TMMverCond = ToMemMapVersionCondition.Greater;
                    break;
                case "Less":
                    TMMverCond = ToMemMapVersionCondition.Less;
                    break;
                case "LessOrEqual":
                    TMMverCond = ToMemMapVersionCondition.LessOrEqual;
                    break;
                default:
                    throw new FileFormatException("Invalid ToMemMapVerCond.");
            }
            // The version list and the comparison together form the condition; how they are
            // evaluated against a memory map version is left to StandardCondition.
            return new StandardCondition(versions, TMMverCond);
        }

        /// <summary>Creates device condition from children element
        /// of the condition Element</summary>
        /// <param name="ConditionXml">  condition Xml</param>
        /// <returns>device condition</returns>
        private DeviceCondition CreateDeviceCondition(XElement ConditionXml)
        {
            List<string>? fromlist = null;
            // FromDevices and ToDevices are each split on commas into a list of device names, e.g.
            // "A,B" becomes ["A","B"]; both lists are built the same way and passed to
            // DeviceCondition in from, to order.
            string[] fromstrings = ConfigSource.GetAttribute(ConditionXml,
                "FromDevices").Split(new char[] { ',' });

            if (fromstrings != null)
            {
                fromlist = new List<string>(fromstrings);
            }

            List<string>? tolist = null;
            string[] tostrings = ConfigSource.GetAttribute(ConditionXml,
                "ToDevices").Split(new char[] { ',' });

            if (tostrings != null)
            {
                tolist = new List<string>(tostrings);
            }

            return new DeviceCondition(fromlist, tolist);
        }

        /// <summary>
        /// Gets all the conversion methods from datafile element.
        /// </summary>
        /// <param name="DataFileXml">datafile element</param>
        /// <returns>list of converise methods</returns>
        private List<ConvertMethodBase> GetConversionMethods(XElement DataFileXml)
        {
            // Unlike unknown converter types, a missing Convert element is an error.
            XElement? ConvertXml = DataFileXml.Element("Convert");
            if (ConvertXml == null)
            {
                throw new FileFormatException("Convert element does not exist.");
            }

            // gets each action element
            var ActionXmls = ConvertXml.Elements().ToList();

            // allocates memory for the action List
            var list = new List<ConvertMethodBase>(ActionXmls.Count);

            // Each child's local name picks its builder; unrecognised names give null and are
            // dropped, so the result can hold fewer entries than there are children, or none at
            // all, without error.
            foreach (XElement a in ActionXmls)
            {
                ConvertMethodBase? newaction;
                switch (a.Name.LocalName)
                {
                    case "TriggerGroupConversion":
                        {
                            newaction = GetTriggerGroupConversion(a);
                            break;
                        }

                    case "PercentToAbsoluteConversion":
                        {
                            newaction = GetPercentToAbsoluteConversion(a);
                            break;
                        }

                    case "SetValueToPropertyConversion":
                        {
                            newaction = GetSetValueToPropertyConversion(a);
                            break;
                        }

                    default:
                        {
                            newaction = null;
                            break;
                        }
                }
                if (newaction != null)
                {
                    list.Add(newaction);
                }
            }
            return list;
        }

        /// <summary>
        /// Gets Trigger group conversion from passed convert Element
        /// </summary>
        /// <param name="ConvertXml">convert Element</param>
        /// <returns>Trigger group converse method</returns>
        private ConvertMethodBase GetTriggerGroupConversion(XElement ConvertXml)
        {
            // The handler data lives in a TriggerGroupDataHandler child of the conversion element
            // itself.
            XElement? TriggerDataHandlerXml = ConvertXml.Element("TriggerGroupDataHandler");
            if (TriggerDataHandlerXml == null)
            {
                throw new FileFormatException(
                    "TriggerGroupDataHandler element under TriggerGroupConversion element does not exist.");
            }

            // NewSetting is the key of the setting the conversion writes to; a null from
            // GetAttribute is treated as a missing attribute.
            string appliedSetting = ConfigSource.GetAttribute(ConvertXml,
                "NewSetting");
            if (appliedSetting == null)
            {
                throw new FileFormatException(
                    "NewSetting attribute on Convert Element does not exist.");
            }

            var tgDataHandler = new TriggerGroupDataHandler(TriggerDataHandlerXml, false);
            // The returned method pairs the target setting key with the data handler;
            // ConvertConfig looks that key up on the new host to apply the result.
            return new ConvertMethodBase(appliedSetting, tgDataHandler);
        }

        /// <summary>
        /// Gets the percent to absolute conversion from passed convert Element.
        /// </summary>
        /// <param name="ConvertXml">convert Element</param>
        /// <returns>Percent to absolute converion</returns>
        private ConvertMethodBase GetPercentToAbsoluteConversion(XElement ConvertXml)
        {
            // All three of PercentSetting, BaseSetting and AbsoluteSetting must be present before
            // any handler is built.
            string percentSetting = ConfigSource.GetAttribute(ConvertXml,
                "PercentSetting");
            if (percentSetting == null)
            {
                throw new FileFormatException(
                    "PercentSettingToConvert attribute on GetPercentToAbsoluteConversion " +
                    "Element does not exist.");
            }

            string baseSetting = ConfigSource.GetAttribute(ConvertXml,
                    "BaseSetting");
            if (baseSetting == null)
            {
                throw new FileFormatException(
                    "BaseSetting attribute on GetPercentToAbsoluteConversion Element does not exist.");
            }

            string absoluteSetting = ConfigSource.GetAttribute(ConvertXml,
                    "AbsoluteSetting");
            if (absoluteSetting == null)
            {
                throw new FileFormatException(
                    "AbsoluteSetting attribute on Convert Element does not exist.");
            }

            // Direction swaps the roles of the percent and absolute settings while BaseSetting
            // stays the same. Forward, with PercentSetting "P" and AbsoluteSetting "A", the
            // handler receives P first and the method targets A; reversed, the handler receives A
            // first with the reverse flag set and the method targets P.
            bool Reverse = IsReverse(ConvertXml);

            var PercentAbsDataHandler =
                new PercentToAbsConvDataHandler(
                    Reverse ? absoluteSetting : percentSetting,
                    baseSetting,
                    Reverse);

            return new ConvertMethodBase(
                Reverse ? percentSetting : absoluteSetting,
                PercentAbsDataHandler);
        }

        /// <summary>
        /// Gets getValueToattribute conversion from passed convert Element.
        /// </summary>
        /// <param name="ConvertXml">convert Element</param>
        /// <returns>Set setting to attribute converion</returns>
        private ConvertMethodBase GetSetValueToPropertyConversion(XElement ConvertXml)
        {
            // SetValueToPropertyConversion needs NewSetting, SettingKey and PropertyId; each
            // missing one throws with its own message.
            string appliedSetting = ConfigSource.GetAttribute(ConvertXml,
                "NewSetting");
            if (appliedSetting == null)
            {
                throw new FileFormatException(
                    "NewSetting attribute on SetValueToPropertyConversion Element does not exist.");
            }

            string settingKey = ConfigSource.GetAttribute(ConvertXml,
                "SettingKey");
            if (settingKey == null)
            {
                throw new FileFormatException(
                    "SettingKey attribute on SetValueToPropertyConversion Element does not exist.");
            }

            string settingProperty = ConfigSource.GetAttribute(ConvertXml,
                        "PropertyId");
            if (settingProperty == null)
            {
                throw new FileFormatException(
                    "propertyId attribute on SetValueToPropertyConversion Element does not exist.");
            }

            // The PropertyId text is turned into a PropertyId value by PropertyLib before the
            // handler is created.
            PropertyId propertyId = PropertyLib.ConvertFromString(settingProperty);

            // The handler gets the setting key and property id, while NewSetting becomes the
            // target key of the returned method.
            var dataHandler = new SetValueToProperty_ActionDataHandler(settingKey, propertyId);
            return new ConvertMethodBase(appliedSetting, dataHandler);
        }
        #endregion

        #region Private Helper

        /// <summary>
        /// determins if a convert direction is reverse
        /// </summary>
        /// <param name="ConvertXml">this convert xml</param>
        /// <returns>if this xml is reverse</returns>
        private bool IsReverse(XElement ConvertXml)
        {
            // Only the exact, case-sensitive value "Reverse" selects the reverse direction; a
            // missing attribute or any other text, such as "reverse" or "Forward", means forward.
            string att = ConfigSource.GetAttribute(ConvertXml, "Direction");
            //if there is no attribute set, it's not reverse
            if (att == null)
            {
                return false;
            }
            //if its not null, we actually check the value
            else
            {
                if (att == "Reverse")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion

        #region IConversionFileHandler Members

        ///<inheritdoc />
        public ConversionXmlInfo GetHeader(Stream DataFile)
        {
            // No rewind here: loading starts at the current stream position, so a stream already
            // read to its end fails to parse. Version is parsed into an FwVersion.
            var dataFile = XElement.Load(DataFile);
            return new ConversionXmlInfo
            {
                Key = ConfigSource.GetAttribute(dataFile, "Key"),
                Version = new FwVersion(ConfigSource.GetAttribute(dataFile, "Version")),
                MemoryMap = ConfigSource.GetAttribute(dataFile, "MemoryMap")
            };
        }

        /// <inheritdoc />
        public ConversionCondition GetCondition(Stream DataFile)
        {
            // Rewinding lets this follow GetHeader or GetConverters on the same stream; the stream
            // must be seekable, as setting Position on one that is not throws
            // NotSupportedException.
            DataFile.Position = 0;
            var dataFile = XElement.Load(DataFile);
            return GetCondition(dataFile);
        }

        /// <inheritdoc />
        public List<ConvertMethodBase> GetConverters(Stream DataFile)
        {
            // Rewound for the same reason as GetCondition; each call parses the full document
            // again rather than reusing a previous load.
            DataFile.Position = 0;
            var dataFile = XElement.Load(DataFile);
            return GetConversionMethods(dataFile);
        }

        #endregion IConversionFileHandler Members
    }
}
