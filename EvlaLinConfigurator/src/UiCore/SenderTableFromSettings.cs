/*
 * Rebuilds a sender table from a flat SetInfo record of saved settings and hands it, with the
 * sender name as ASCII bytes, to a factory. Sender type text is mapped through
 * SenderTableDef.ConvertSenderTypeStr, and ConvertSenderType below gives the matching text back.
 * Only the input types of the table's sender type are passed to the new table.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Sender.Table;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.Factory;
using ZenteVel.Setting;
using ZenteVel.Utility;

namespace EvlaLinConfigurator.UiCore
{
    class SenderTableFromSettings
    {
        #region Internal Methods
        /// <summary>
        /// The result is delivered through the factory's Table and SenderName properties, not
        /// returned.
        /// </summary>
        internal static void CreateTable(SetInfo TableData, List<AnalogInputType> AllInputTypes, ISenderTableFactory Factory)
        {
            SenderType SenderType = SenderTableDef.ConvertSenderTypeStr(TableData["SenderType"]);
            string YvalUnitType = TableData["YvalUnitType"];
            string XvalUnit = TableData["XvalUnit"];
            string YvalUnit = TableData["YvalUnit"];
            string[] XvalsStr = TableData["Xvals"].Split(',');
            string[] YvalsStr = TableData["Yvals"].Split(',');
            Int32 NumPairs = XvalsStr.Length;
            string SenderNameStr = TableData["SenderName"];
            // An empty or missing name becomes a single space, so the byte array is never empty.
            // Characters outside ASCII are encoded as '?'.
            byte[] SenderName = System.Text.Encoding.ASCII.GetBytes(string.IsNullOrEmpty(SenderNameStr) ? " " : SenderNameStr);
            List<AnalogInputType> FilteredInputList = FilterInputTypesBySenderType(AllInputTypes, SenderType);

            var Table = new SenderTable(SenderType, YvalUnitType, XvalUnit, YvalUnit,
                                    ConvertToDbl(XvalsStr), ConvertToDbl(YvalsStr), NumPairs, FilteredInputList);
            Table.Key = TableData["SenderKey"];

            // CurrentResistor is optional; when present it is parsed with the invariant culture
            // and inserted into the table.
            string Resistor = TableData["CurrentResistor"];
            if (Resistor != null) Table.InsertResistorValue(Convert.ToInt32(Resistor, new CultureInfo("")));

            Factory.Table = Table;
            Factory.SenderName = SenderName;
             
            
        }
         /// <summary>
         /// Produces the same strings ConvertSenderTypeStr accepts, so values round-trip; every
         /// other value gives "Invalid".
         /// </summary>
         internal static string ConvertSenderType(SenderType SensorType)
        {
            switch (SensorType)
            {
                case SenderType.Current: return "Current";
                case SenderType.Resistance: return "Resistance";
                case SenderType.Voltage: return "Voltage";
                default: return "Invalid";
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Keeps input order: [Voltage A, Current B, Voltage C] filtered by Voltage gives [A, C].
        /// </summary>
        private static List<AnalogInputType> FilterInputTypesBySenderType(List<AnalogInputType> InputDefsSupportedByInput, SenderType SelectedInputType)
        {
            // Create another array with just the one input that the sender support
            List<AnalogInputType> InputDefsSupportedBySender = new List<AnalogInputType>();

            foreach (AnalogInputType InputDef in InputDefsSupportedByInput)
            {
                if (InputDef.InputType == SelectedInputType) InputDefsSupportedBySender.Add(InputDef);
            }
            return InputDefsSupportedBySender;
        }

        private static double[] ConvertToDbl(string[] StringData)
        {
            double[] ReturnData = new double[StringData.Length];
            for (int i = 0; i < StringData.Length; i++) ReturnData[i] = Convert.ToDouble(StringData[i], new CultureInfo(""));

            return ReturnData;
        }
        #endregion
    }
    
}
