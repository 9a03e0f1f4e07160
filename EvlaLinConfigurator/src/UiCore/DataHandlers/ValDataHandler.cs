using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Globalization;
using ZenteVel.Memory;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Utility;
using ZenteVel.Units;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    /// <summary>
    /// Data handler implementation for handling VAL defs.
    /// </summary>
    public class ValDataHandler : IDataHandler
    {
        #region Structs

        /// <summary>
        /// VAL def representation.
        /// </summary>
        internal struct ValDef
        {
            internal int ByteOffset;
            internal int NumOfBytes;
            internal string Unit;
            internal decimal Gain;
            internal decimal Offset;
        }
        #endregion

        #region Fields

        /// <summary>
        /// The XML node with the configuration information for the data 
        /// handler.
        /// </summary>
        private readonly XElement _configInfo;

        /// <summary>
        /// Cached VAL defs.
        /// </summary>
        private readonly ValDef[] _convsDefs;
        #endregion

        #region Constructors

        /// <summary>
        /// The default Constructor.
        /// </summary>
        /// <param name="configInfo">The configuration XML node for the data 
        /// handler.</param>
        public ValDataHandler(XElement configInfo)
        {
            if (configInfo == null)
            {
                throw new ArgumentNullException("configInfo");
            }
            _configInfo = configInfo;
            // The defs are parsed once here and reused by every conversion; later changes to the
            // XML children are not picked up.
            _convsDefs = CreateValDefs(new List<XElement>(configInfo.Elements()));
        }
        #endregion

        #region Private Members

        /// <summary>
        /// Creates the VAL defs based on the input configuration info.
        /// </summary>
        /// <param name="valDefsElements">VAL def elements.</param>
        /// <returns>The resulting VAL defs.</returns>
        private static ValDef[] CreateValDefs(List<XElement> valDefsElements)
        {
            ValDef[] valDefs = new ValDef[valDefsElements.Count];
            string value;
            for (int valDefCount = 0; valDefCount < valDefsElements.Count; valDefCount++)
            {
                value = ConfigSource.GetAttribute(valDefsElements[valDefCount], "ByteOffset");
                if (value == null)
                {
                    valDefs[valDefCount].ByteOffset = 0;
                }
                else
                {
                    // Attribute values are parsed with the invariant culture, so decimals in the
                    // config must use ".".
                    valDefs[valDefCount].ByteOffset = System.Convert.ToInt32(value, new CultureInfo(""));
                }

                value = ConfigSource.GetAttribute(valDefsElements[valDefCount], "NumOfBytes");
                if (value == null)
                {
                    // A missing NumOfBytes means one byte, and a missing Gain means 1, so an empty
                    // def reads byte 0 unchanged.
                    valDefs[valDefCount].NumOfBytes = 1;
                }
                else
                {
                    valDefs[valDefCount].NumOfBytes = System.Convert.ToInt32(value, new CultureInfo(""));
                }

                value = ConfigSource.GetAttribute(valDefsElements[valDefCount], "Units");
                valDefs[valDefCount].Unit = value;

                value = ConfigSource.GetAttribute(valDefsElements[valDefCount], "Gain");
                if (value == null)
                {
                    valDefs[valDefCount].Gain = 1.0M;
                }
                else
                {
                    valDefs[valDefCount].Gain = System.Convert.ToDecimal(value, new CultureInfo(""));
                }

                value = ConfigSource.GetAttribute(valDefsElements[valDefCount], "Offset");
                if (value == null)
                {
                    valDefs[valDefCount].Offset = 0;
                }
                else
                {
                    valDefs[valDefCount].Offset = System.Convert.ToDecimal(value, new CultureInfo(""));
                }
            }

            return valDefs;
        }

        /// <summary>
        /// Returns the total length of the raw bytes based on the def information.
        /// </summary>
        /// <param name="Defs">VAL definitions.</param>
        /// <returns>The length of the raw bytes.</returns>
        private static int ByteArrayLength(ValDef[] Defs)
        {
            int numOfBytes = 0;
            foreach (ValDef vDef in Defs)
            {
                // The total is a plain sum, which assumes the defs do not overlap. It does not
                // take ByteOffset into account, so defs placed past their summed lengths would
                // write beyond the array in ToByte.
                numOfBytes += vDef.NumOfBytes;
            }
            return numOfBytes;
        }

        /// <summary>
        /// Converts the raw data to a valid number with respect to the VAL 
        /// definition and the destination unit.
        /// </summary>
        /// <param name="data">Raw data.</param>
        /// <param name="finalUnit">Destination unit.</param>
        /// <param name="defs">VAL definitions.</param>
        /// <returns>The resulting number.</returns>
        internal static decimal FromByte(byte[] data, string finalUnit, ValDef[] defs)
        {
            decimal number;

            number = 0;

            foreach (ValDef def in defs)
            {
                byte[] bytes = new byte[def.NumOfBytes];

                // Array.Copy throws if any def reaches past the end of data; the input must cover
                // every offset plus its length.
                Array.Copy(data, def.ByteOffset, bytes, 0, def.NumOfBytes);

                /*
                 * Retrieved number.
                 */
                decimal tValue = System.Convert.ToDecimal(Numbers.BytesToUInt(bytes));

                /*
                 * Applying offset and gain.
                 */
                tValue = (tValue * def.Gain) + def.Offset;

                /*
                 * Converting unit if necessary.
                 */
                if (def.Unit != null && finalUnit != null &&
                    def.Unit != finalUnit)
                {
                    double newVal;
                    UnitConverter.ConvertUnits(System.Convert.ToDouble(tValue), def.Unit, finalUnit, out newVal);

                    tValue = System.Convert.ToDecimal(newVal);
                }

                /*
                 * Accumulating the number.
                 */
                number = number + tValue;
            }

            return number;
        }

        /// <summary>
        /// Convert a number to a valid raw data based on VAL def and destination 
        /// unit.
        /// </summary>
        /// <param name="number">Original number for conversion.</param>
        /// <param name="unit">Source unit.</param>
        /// <param name="defs">VAL definitions.</param>
        /// <returns>The resulting data.</returns>
        internal static byte[] ToByte(decimal number, string unit, ValDef[] defs)
        {
            byte[] data = new byte[ValDataHandler.ByteArrayLength(defs)];

            decimal subNumber = number;

            for (int i = 0; i < defs.Length; i++)
            {
                decimal tNum = subNumber;

                /*
                 * Converting unit if necessary.
                 */
                if (unit != null && defs[i].Unit != null && unit != defs[i].Unit)
                {
                    double newVal;
                    UnitConverter.ConvertUnits(System.Convert.ToDouble(tNum), unit, defs[i].Unit, out newVal);

                    tNum = System.Convert.ToDecimal(newVal);

                    subNumber = tNum;
                    if (i != (defs.Length - 1))
                    {
                        // Every def but the last takes the whole part in its own unit, and the
                        // last one rounds. The leftover fraction is converted back to the source
                        // unit and carried into the next def.
                        tNum = Math.Truncate(tNum);
                    }
                    else
                    {
                        tNum = Math.Round(tNum);
                    }
                    subNumber = subNumber - tNum;
                    UnitConverter.ConvertUnits(System.Convert.ToDouble(subNumber), defs[i].Unit, unit, out newVal);
                    subNumber = System.Convert.ToDecimal(newVal);
                }
                else
                {
                    subNumber = 0;
                }

                /*
                 * Adding offset and gain.
                 */
                tNum = tNum - defs[i].Offset;
                // A Gain of 0 in the config throws DivideByZeroException here.
                tNum = tNum / defs[i].Gain;

                /*
                 * Processing number.
                 */
                byte[] sBytes = General.ConvertToByteArray(System.Convert.ToInt32(tNum));
                // At most NumOfBytes bytes are copied, so high-order bytes of a number too large
                // for the field are silently dropped.
                int numBytes = sBytes.Length < defs[i].NumOfBytes ? sBytes.Length : defs[i].NumOfBytes;

                /*
                 * Assming that the byte array is initialized to 0, if the
                 * resulting number is smaller than the VAL def the rest of
                 * the bytes will remain 0.
                 */
                Array.Copy(sBytes, 0, data, defs[i].ByteOffset, numBytes);
            }

            return data;
        }
        #endregion

        #region IConversion Members

        /// <summary>
        /// Converts raw bytes to double.
        /// </summary>
        /// <param name="RemoteData">The data segment for references data.</param>
        /// <param name="ControlsHost">The host for finding other controls in the
        /// UI.</param>
        /// <param name="Value">Represents the raw data val from the DBC 
        /// file.</param>
        /// <returns>Returns the DoubleVal with the calculated value.</returns>
        public Val Convert(
            Mem RemoteData, 
            IFindControl ControlsHost, 
            Val Value)
        {
            /*
             * Return the number.
             */
            return new DoubleVal(System.Convert.ToDouble(
                FromByte(
                    ValConvert.ToByteArray(Value), 
                    ConfigSource.GetAttribute(_configInfo, "Units"),
                    _convsDefs)));
        }

        /// <summary>
        /// Converts double to raw bytes.
        /// </summary>
        /// <param name="RemoteData">The data segment for references data.</param>
        /// <param name="ControlsHost">The host for finding other controls in
        /// the UI.</param>
        /// <param name="Value">Represents the double val to be converted.
        /// </param>
        /// <returns>Returns the ByteArrayVal with the calculated value.
        /// </returns>
        public Val ConvertBack(
            Mem RemoteData, 
            IFindControl ControlsHost, 
            Val Value)
        {
            // The double goes through decimal before conversion, and a NaN or infinite value
            // throws OverflowException here.
            return new ByteArrayVal(
                ToByte(
                    System.Convert.ToDecimal(ValConvert.ToDouble(Value)), 
                    ConfigSource.GetAttribute(_configInfo, "Units"),
                    _convsDefs));
        }
        #endregion
    }
}
