/*
 * Picks the table factory for a sender table type and holds the unit helpers the factories use to
 * read and write device data. rGetUserYUnit maps between device unit numbers and unit strings
 * through two static readonly dictionaries. rGetXUnits gives the X unit for a sender type.
 * ConvertUnits moves Y values into the unit stored on the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Sender.Table;
using ZenteVel.Units;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Sender.InputType;

namespace ZenteVel.Sender.Factory
{
    public static class SenderFactoryLib
    {
        /// <summary>
        /// Creates a factory to edit and convert Sender Panel and Sender Table instances for writing or reading
        /// the values from the device.
        /// </summary>
        /// <param name="TableType">The ObjectType of the SenderTable</param>
        /// <param name="YvalSpecs">The specifications of the allowed Y values</param>
        /// <param name="InternalUnitSystem">The unit system type which will be used internally.</param>
        /// <param name="FactoryConfig">Factory Configuration Settings.</param>
        /// <param name="BigScreenId">The screen id used by the pro sender factory.</param>
        /// <returns></returns>
        public static ISenderTableFactory Create(string TableType, SenderYValSpecs YvalSpecs, UnitSystem InternalUnitSystem,
                                                 ISenderFactoryConfig FactoryConfig, byte BigScreenId)
        {
            ISenderTableFactory Factory;

            // The match is exact and case-sensitive. Any other name throws rather than returning
            // null. BigScreenId is only passed on for "proSender".
            switch (TableType)
            {
                case "gSender":
                    Factory = new GSC400SenderFactory(YvalSpecs, InternalUnitSystem, FactoryConfig);
                    break;    
                case "rSender":
                    Factory = new TgSenderFactory(YvalSpecs, InternalUnitSystem, FactoryConfig);
                    break;
                case "proSender":
                    Factory = new TgProSenderFactory(YvalSpecs, InternalUnitSystem, FactoryConfig, BigScreenId);
                    break;
                default:
                    throw new ArgumentException(TableType + " is not supported.");
            }

            return Factory;
        }

        //Maps the unit numbers used by the device to the unit strings, e.g. 1 -> Celsius, 2 -> Fahrenheit.
        internal static string rGetUserYUnit(int YUnit, string YUnitType)
        {
            try
            {
                // This is a two-level lookup: unit type first, then the unit number. For example,
                // ("Pressure", 2) gives "PSI", while ("Level", 2) or an unknown type hits the
                // catch.
                return YUnitsDic[YUnitType][YUnit];
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// This is the reverse of the lookup above, keyed by unit string alone. Numbers repeat
        /// across types, so "F", "PSI" and "m" all give 2. An unknown string gives 0, which no
        /// table entry uses.
        /// </summary>
        internal static int rGetUserYUnit(string YUnit)
        {
            try
            {
                return YUnitsIntDic[YUnit];
            }
            catch (KeyNotFoundException)
            {
                return 0;
            }
        }

        /// <summary>
        /// The outer keys are the same Y unit types that ConvertUnits handles. Types with a single
        /// unit have only entry 1.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<int, string>> YUnitsDic =
            new Dictionary<string, Dictionary<int, string>>()
        {
            { "Temperature", new Dictionary<int, string>() { {1, "C"}, {2, "F"} } },
            { "Level", new Dictionary<int, string>() { {1, "%"} } },
            { "Pressure", new Dictionary<int, string>() { {1, "kPa"}, {2, "PSI"} } },
            { "Voltage", new Dictionary<int, string>() { { 1, "V" } } },
            { "Current", new Dictionary<int, string>() { { 1, "A" } } },
            { "Speed", new Dictionary<int, string>() { { 1, "RPM" } } },
            { "Length", new Dictionary<int, string>() { { 1, "ft" }, { 2, "m" } } },
        };

        /// <summary>
        /// No unit type key is needed because each unit string appears under only one type in
        /// YUnitsDic.
        /// </summary>
        private static readonly Dictionary<string, int> YUnitsIntDic = new Dictionary<string, int>()
        {
            {"C", 1 }, { "F", 2 }, {"kPa", 1 }, { "PSI", 2 }, 
            { "%", 1 }, {"V", 1}, {"A", 1}, {"RPM", 1}, { "ft", 1 }, { "m", 2 }
        };

        internal static string rGetXUnits(SenderType Type)
        {
            switch (Type)
            {
                case SenderType.Resistance:
                    return "Ohms";
                case SenderType.Voltage:
                    return "V";
                case SenderType.Current:
                    return "mA";
            }
            // Any other SenderType, such as Invalid, ends here. GSC400SenderFactory.CreateTable
            // catches this ArgumentException and reports failure by returning true.
            throw new ArgumentException("GetXUnits of SenderTable argument is invalid.");
        }

        /// <summary>
        /// Returns the value in the device's stored unit: Celsius goes to F, kPa to PSI, and m to
        /// ft. Values already in those units pass through unchanged, as do single-unit types.
        /// CreateData multiplies the result by 10, so 72.5 F is written as 725 across two bytes.
        /// </summary>
        internal static double ConvertUnits(double Yval, string YUnitType, string YUnits)
        {
            double ConvertVal;

            switch (YUnitType)
            {
                case "Temperature":
                    // The comparison is ordinal, so "c" or "KPA" does not match and falls to the
                    // else branch, which returns the value unconverted.
                    if (YUnits.Equals("C", StringComparison.Ordinal))
                    {
                        UnitConverter.ConvertUnits(Yval, YUnits, "F", out ConvertVal);
                        return ConvertVal;
                    }
                    else
                    {
                        return Yval; 
                    }
                case "Pressure":
                    if (YUnits.Equals("kPa", StringComparison.Ordinal))
                    {
                        UnitConverter.ConvertUnits(Yval, YUnits, "PSI", out ConvertVal);
                        return ConvertVal;

                    }
                    else
                    {
                        return Yval;
                    }
                case "Length":
                    if (YUnits.Equals("m", StringComparison.Ordinal))
                    {
                        UnitConverter.ConvertUnits(Yval, YUnits, "ft", out ConvertVal);
                        return ConvertVal;

                    }
                    else
                    {
                        return Yval;
                    }
                case "Level":
                case "Speed":
                case "Voltage":
                case "Current":
                    return Yval;
                default:
                    // An unknown type throws a plain Exception rather than ArgumentException, so
                    // the ArgumentException catch in CreateTable would not handle it.
                    throw new Exception("ConvertUnits in SenderTable invalid Y unit type.");

            }
        }
    }
}
