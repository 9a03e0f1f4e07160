/*
 * Converts between an 84-byte sender write array and an rSenderTable in both directions.
 * CreateTable validates the name checksum, decodes the ASCII Y unit, the little-endian 16-bit base
 * and Y counts and the packed key byte, then builds and processes a table that it keeps in _Table.
 * CreateData reads _Table back and packs it into a new array that it keeps in _SenderData, using
 * the same byte offsets. It inverts the gain and offset scaling that CreateTable applies from the
 * SenderYValSpecs. Both return true on failure and false on success; a failing CreateTable leaves
 * _Table as it was and a failing CreateData leaves _SenderData as it was.
 */
using ZenteVel.Memory.Checksum;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.Table;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Utility;
using ZenteVel.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace ZenteVel.Sender.Factory
{
    public class TgProSenderFactory : ISenderTableFactory
    {
        /// <summary>
        /// Gain and offset specs, looked up by unit type and unit, that turn raw 16-bit Y counts
        /// into engineering values and back.
        /// </summary>
        private SenderYValSpecs _YvalSpecs;
        /// <summary>
        /// CreateData passes this with the table's Y unit to UnitConverter.GetEquivalent to pick
        /// the unit the Y values are stored in.
        /// </summary>
        private UnitSystem _InternalUnitSystem;
        /// <summary>
        /// Maps the device key nibble of byte 83 to the analog input type that converts raw base
        /// counts.
        /// </summary>
        private ISenderFactoryConfig _IFactoryConfig;
        /// <summary>
        /// Holds the last array passed to CreateTable, including one that failed, or the array
        /// CreateData built.
        /// </summary>
        private byte[] _SenderData;
        private rSenderTable _Table;
        private byte[] _Name;
        /// <summary>
        /// Written to byte 6, where the validator expects the checksum of the name bytes.
        /// </summary>
        private byte _NameChecksum = 0;
        /// <summary>
        /// Written unchanged to byte 1 by CreateData; CreateTable does not read byte 1.
        /// </summary>
        private byte _BigScreenId = 0;
        /// <summary>
        /// Maps the trimmed ASCII unit from bytes 2 to 5 to its unit type; lookups are case
        /// sensitive, so "kpa" finds no entry and CreateTable fails.
        /// </summary>
        private readonly Dictionary<string, string> _YUnitTypeDic = new Dictionary<string, string>()
                {
                    {"F", "Temperature" },
                    {"C", "Temperature" },
                    {"%", "Level" },
                    {"PSI", "Pressure" },
                    {"kPa", "Pressure" },
                    {"V", "Voltage" },
                    {"A", "Current" },
                    {"RPM", "Speed" },
                    {"ft", "Length" },
                    {"m", "Length" }
                };

        #region property
        public TgProSenderFactory(SenderYValSpecs YvalSpecs,
                                        UnitSystem InternalUnitSystem,
                                        ISenderFactoryConfig FactoryConfig, byte BigScreenId)
                                    
        {
            _YvalSpecs = YvalSpecs;
            _InternalUnitSystem = InternalUnitSystem;
            _IFactoryConfig = FactoryConfig;
            _BigScreenId = BigScreenId;
        }
        /// <summary>
        /// A value that is already an rSenderTable is stored as is, without processing; any other
        /// SenderTable is wrapped in a new rSenderTable and processed against _YvalSpecs. Null
        /// clears the table, and CreateData then returns true.
        /// </summary>
        public SenderTable Table
        {
            get { return _Table; }
            set {
                if (value == null) {
                    _Table = null;
                    return;
                }
                if (value is rSenderTable)
                {
                    _Table = value as rSenderTable;
                }
                else
                {
                    _Table = new rSenderTable(value);
                    _Table.Process(_YvalSpecs);
                }
            }
        }
        /// <summary>
        /// CreateTable and CreateData both overwrite this, so a value set here lasts only until the
        /// next of those calls.
        /// </summary>
        public byte[] SenderName
        {
            get { return _Name; }
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                }
            }
        }
        public byte[] SenderData
        {
            get { return _SenderData; }
        }
        public UnitSystem InternalUnitSystem
        {
            get { return _InternalUnitSystem; }
            set
            {
                if (value != _InternalUnitSystem)
                {
                    _InternalUnitSystem = value;
                }
            }
        }
        #endregion property

        /// <summary>
        /// Create a new rSenderTable object from sender write array data.
        /// </summary>
        /// <param name="SenderData"></param>
        /// <returns>True if operation fails, false if operation succeeds.</returns>
        public bool CreateTable(byte[] SenderData)
        {
            // Stored before validation, so SenderData shows the input even when this method fails.
            _SenderData = SenderData;
            if (!proValidateWriteArray(SenderData))
                return true;

            // The low nibble of byte 83 is the device key; the high nibble holds the user Y unit
            // code read further down.
            Byte DeviceKey = (byte)(SenderData[83] & 0x0F);
            AnalogInputType InputType = _IFactoryConfig.GetInputTypeForSender(DeviceKey);
            if (InputType == null)
                return true;

            // Create device name
            byte[] Name = new byte[13];
            // Name bytes sit at offsets 7 to 19, the same 13 bytes the validator checks against
            // byte 6.
            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = SenderData[i + 7];
            }
            _Name = Name;

            // Set the YUnitType and YUnit.
            byte[] RawYUnit = new byte[4];
            // Bytes 2 to 5 hold the Y unit as zero-padded ASCII, the form ConvertProUnitToAscii
            // writes.
            Array.Copy(SenderData, 2, RawYUnit, 0, 4);
            string YUnit = GetProYUnits(RawYUnit);
            if (YUnit == null)
                return true;
            string YUnitType = GetProYUnitType(YUnit);
            if (YUnitType == null)
                return true;

            // set the XUnits.
            string XUnit = SenderFactoryLib.rGetXUnits(InputType.InputType);

            // Set base values and number of table points.
            double[] BaseValues = new double[rSenderTable._MAX_TABLE_SIZE];
            // Each base point is a little-endian 16-bit count starting at byte 52; for example
            // bytes 0x2C and 0x01 give 44 + 1 * 256 = 300 before the input type converts it.
            Double RawVal = Convert.ToDouble(SenderData[52]) + Convert.ToDouble(SenderData[53]) * 256;
            BaseValues[0] = InputType.CalculateValue(RawVal);
            int TablePoints;
            // Points are read until a converted value equals the one before it, which marks the
            // end of the used table. With values 10, 20, 30, 30 the loop breaks at index 3 and
            // keeps three points. A repeat at index 1 is bumped so both points are kept, and with
            // no repeat all _MAX_TABLE_SIZE points are kept.
            for (TablePoints = 1; TablePoints < rSenderTable._MAX_TABLE_SIZE; TablePoints++)
            {
                RawVal = Convert.ToDouble(SenderData[52 + (2 * TablePoints)]) + Convert.ToDouble(SenderData[53 + (TablePoints * 2)]) * 256;
                BaseValues[TablePoints] = InputType.CalculateValue(RawVal);
                if (BaseValues[TablePoints] == BaseValues[TablePoints - 1])
                {
                    if (TablePoints == 1)
                        TablePoints++;
                    break;
                }
            }
            double[] BaseData = new double[TablePoints];
            Array.Copy(BaseValues, BaseData, TablePoints);

            // Calculate YData.
            RoYValSpec Spec = _YvalSpecs.GetYValueSpec(YUnitType, YUnit);
            // Bytes 20 and 21 hold the shift CreateData added to make every raw Y count
            // non-negative; subtracting it first restores negative counts before gain and offset
            // apply.
            Double YOffset = Convert.ToDouble(SenderData[20]) + Convert.ToDouble(SenderData[21]) * 256;
            double[] YData = new double[TablePoints];
            for (int i = 0; i < TablePoints; i++)
            {
                // Y counts start at byte 22, two bytes each. Example: raw 258 with a stored shift
                // of 10, gain 0.5 and spec offset -40 gives (258 - 10) * 0.5 - 40 = 84.
                YData[i] = Convert.ToDouble(SenderData[22 + (i * 2)]) + Convert.ToDouble(SenderData[23+(i*2)]) * 256;
                YData[i] -= YOffset;
                YData[i] = YData[i] * Spec.Gain + Spec.Offset;
            }

            //Convert to User YUnit.
            string UserYUnit = SenderFactoryLib.rGetUserYUnit((byte)(SenderData[83]>>4), YUnitType);
            if (UserYUnit == null)
                return true;
            if (UserYUnit != YUnit)
            {
                for(int i=0; i<YData.Length; i++)
                {
                    UnitConverter.ConvertUnits(YData[i], YUnit, UserYUnit, out double tempValue);
                    YData[i] = tempValue;
                }
            }

            // Create the new table.
            rSenderTable Table = new rSenderTable(InputType.InputType,
                                                YUnitType,
                                                XUnit,
                                                UserYUnit,
                                                BaseData,
                                                YData,
                                                BaseData.Length,
                                                new List<AnalogInputType> { InputType });
            // Byte 82 is carried into the table unchanged, and CreateData writes it back to the
            // same offset.
            Table.sDeviceKey = SenderData[82];
            // A table that fails processing is dropped and the previous _Table stays in place.
            Table.Process(_YvalSpecs);
            if (!Table.IsValid)
                return true;

            // Assign the table to this class.
            this._Table = Table;
            return false;
        }

        /// <summary>
        /// Create new write data for sender.
        /// </summary>       
        /// <returns>True if operation failed.</returns>
        public bool CreateData(byte[] NameAscii, byte NameChecksum)
        {
            // Name and checksum are stored even if the method then fails for lack of a valid
            // table.
            _Name = NameAscii;
            _NameChecksum = NameChecksum;

            if (_Table == null)
                return true;

            // Create array to store data in.

            Byte[] newData = new Byte[84];
            if (!_Table.IsValid)
                return true;

            // Byte 0 carries the input type's control id; byte 1 carries the big screen id given
            // to the constructor.
            newData[0] = _Table.InputType.ControlId;
            newData[1] = _BigScreenId;

            // Get conversion specs from table yunit to unit.
            string Equiv = UnitConverter.GetEquivalent(_InternalUnitSystem, _Table.YUnit);
            // The stored unit is the table's Y unit mapped into _InternalUnitSystem. Its spec
            // supplies the unit text for bytes 2 to 5 and the gain and offset used to scale each
            // point.
            RoYValSpec YValSpec = _YvalSpecs.GetYValueSpec(_Table.YUnitType, Equiv);

            // Write YUnit type ascii.
            Byte[] TgUnitAscii = ConvertProUnitToAscii(YValSpec.Unit);
            newData[2] = TgUnitAscii[0];
            newData[3] = TgUnitAscii[1];
            newData[4] = TgUnitAscii[2];
            newData[5] = TgUnitAscii[3];

            // The checksum goes in byte 6, ahead of the name bytes it covers, matching what
            // proValidateWriteArray checks.
            newData[6] = _NameChecksum;
            // Write Name ascii.
            for (int i = 0; i < _Name.Length; i++)
            {
                newData[i + 7] = _Name[i];
            }

            // Loop through table and convert each number to raw values.
            double[] YData, RawYVal;
            // BaseData is read as two blocks: the first MAX_TABLE_SIZE entries are Y values scaled
            // here, and the next _MAX_TABLE_SIZE entries are base values written as they are from
            // byte 52.
            YData = _Table.BaseData;
            RawYVal = new double[_Table.MAX_TABLE_SIZE];
            for (int i = 0; i < RawYVal.Length; i++)
            {
                UnitConverter.ConvertUnits(YData[i], _Table.YUnit, YValSpec.Unit, out double tempValue);
                // Inverse of CreateTable's scaling, raw = (value - Offset) / Gain, so with gain
                // 0.5 and offset -40 a value of 84 becomes 248.
                RawYVal[i] = (tempValue - YValSpec.Offset) / YValSpec.Gain;
            }
            // Determine if there are neg values in table and determine the offset to use.
            double NegValOffset = RawYVal.Min();
            // The smallest raw value decides the shift: raw values -5, 0 and 12 give a shift of 5
            // and are stored as 0, 5 and 17; with no negative value the shift is 0.
            NegValOffset = (NegValOffset < 0) ? (NegValOffset * -1) : 0;

            // Write Y_Offset
            newData[20] = Numbers.GetLowByte(NegValOffset);
            newData[21] = Numbers.GetHighByte(NegValOffset);

            // Loop through XData and write output resistances and voltages into data.
            for (int i = 0; i < _Table.MAX_TABLE_SIZE; i++)
            {
                // Y counts go from byte 22 and base counts from byte 52, each split low byte
                // first, the order CreateTable reads back.
                double TempVal = RawYVal[i] + NegValOffset;
                newData[22 + (i * 2)] = Numbers.GetLowByte(TempVal);
                newData[23 + (i * 2)] = Numbers.GetHighByte(TempVal);
                newData[52 + (i * 2)] = Numbers.GetLowByte(YData[i+rSenderTable._MAX_TABLE_SIZE]);
                newData[53 + (i * 2)] = Numbers.GetHighByte(YData[i+rSenderTable._MAX_TABLE_SIZE]);
            }

            // Create device key byte
            newData[82] = Convert.ToByte(_Table.sDeviceKey);
            // The low nibble keeps the device key and the high nibble gets the user Y unit code,
            // the split CreateTable decodes from byte 83.
            newData[83] = (byte)(_Table.InputType.DeviceKey & 0x0F);

            // Shift Y yunit and OR with out value
            newData[83] += (byte)(
                SenderFactoryLib.rGetUserYUnit(_Table.YUnit) << 4
                );

            // Assign new data to sender data object.
            _SenderData = newData;

            return false;
        }

        /// <summary>
        /// Rejects an array whose first byte is 255, then checks the 13 name bytes from offset 7
        /// against the checksum in byte 6. An empty array throws rather than returning false.
        /// </summary>
        private static bool proValidateWriteArray(byte[] ArrayRead)
        {
            if (ArrayRead[0] > 254)
                return false;

            if (!MemChecksumHelper.IsTgCheckSumOk(ArrayRead.Skip(7).Take(13).ToArray(), ArrayRead[6], 1, 0))
                return false;

            return true;
        }
        /// <summary>
        /// Returns null when the slice is not four bytes or starts with a zero byte; otherwise
        /// trailing zero bytes are trimmed, so 'P','S','I',0 gives "PSI".
        /// </summary>
        private static string GetProYUnits(byte[] RawYUnitBytes)
        {
            if (RawYUnitBytes.Length != 4 || RawYUnitBytes[0] == 0)
                return null;
            return Encoding.ASCII.GetString(RawYUnitBytes).TrimEnd('\0');
        }
        /// <summary>
        /// Returns null for any unit not in _YUnitTypeDic, which CreateTable treats as failure.
        /// </summary>
        private string GetProYUnitType(string YUnits)
        {
            string YType;

            if (!_YUnitTypeDic.TryGetValue(YUnits, out YType))
                return null;

            return YType;
        }
        /// <summary>
        /// Pads units shorter than four bytes with zeros, so "F" becomes 'F',0,0,0, the form
        /// GetProYUnits trims back. A unit longer than four bytes throws out of CreateData instead
        /// of making it return true.
        /// </summary>
        private static byte[] ConvertProUnitToAscii(string Unit)
        {
            byte[] RawUnit = Encoding.ASCII.GetBytes(Unit);

            // Don't allow units longer than four characters.
            if (RawUnit.Length > 4)
                throw new ArgumentException("Unit is longer than 4 characters.");

            if (RawUnit.Length < 4)
            {
                byte[] EqualLength = new byte[4];
                Array.Copy(RawUnit, EqualLength, RawUnit.Length);
                RawUnit = EqualLength;
            }
            return RawUnit;
        }
    }
}
