/*
 * Converts between an 80-byte sender write array and an rSenderTable in both directions.
 * CreateTable validates the name checksum and resolves the input type and the Y unit type through
 * the factory config. It reads little-endian base and Y counts, scales the Y counts with the spec
 * for a fixed stored unit per unit type, and keeps the processed table in _Table. CreateData packs
 * _Table back into a new array kept in _SenderData, including a current-sense resistor value split
 * over bytes 77 and 79. Both return true on failure and false on success.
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

namespace ZenteVel.Sender.Factory
{
    public class TgSenderFactory : ISenderTableFactory
    {
        /// <summary>
        /// Gain and offset specs, keyed by unit type and unit, used to scale Y counts in both
        /// directions.
        /// </summary>
        private SenderYValSpecs _YvalSpecs;
        private UnitSystem _InternalUnitSystem;
        /// <summary>
        /// Resolves the device key nibble to an input type and converts the Y unit type between its
        /// byte code and its string key.
        /// </summary>
        private ISenderFactoryConfig _IFactoryConfig;
        /// <summary>
        /// Set only by CreateData; CreateTable does not store its input here.
        /// </summary>
        private byte[] _SenderData;
        private rSenderTable _Table;
        private byte[] _Name;
        /// <summary>
        /// Written to byte 2, the checksum the validator compares with name bytes 3 to 15.
        /// </summary>
        private byte _NameChecksum = 0;

        public TgSenderFactory(SenderYValSpecs YvalSpecs, UnitSystem InternalUnitSystem, ISenderFactoryConfig FactoryConfig)
        {
            _YvalSpecs = YvalSpecs;
            _InternalUnitSystem = InternalUnitSystem;
            _IFactoryConfig = FactoryConfig;
        }

        #region property
        /// <summary>
        /// A value that is already an rSenderTable is stored without processing; any other
        /// SenderTable is wrapped and processed against _YvalSpecs, and null clears the table.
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
            // A failed check returns before anything, including _Name, is changed.
            if (!this.rValidateWriteArray(SenderData))
                return true;

            // The low nibble of byte 78 is the device key; the high nibble is the user Y unit
            // code.
            Byte DeviceKey = (byte)(SenderData[78] & 0x0F);
            AnalogInputType InputType = _IFactoryConfig.GetInputTypeForSender(DeviceKey);
            if (InputType == null)
                return true;

            // Get the current resistor value in ohms for current sensors.
            int CurResOhms = Get4to20mAOhms(SenderData[77], SenderData[79]);

            // Set the current resisor value.
            if (InputType.InputType == SenderType.Current &&
                InputType is CircuitAnalogType)
                (InputType as CircuitAnalogType).Resistance = CurResOhms;

            // Create device name
            byte[] Name = new byte[13];
            for (int i = 0; i < Name.Length; i++)
            {
                // Name bytes sit at offsets 3 to 15, the range the validator checksums.
                Name[i] = SenderData[i + 3];
            }
            _Name = Name;

            // Get the YUnit type from the data array and convert it to UnitType.
            string XUnit;
            string YUnit;
            string YUnitType;
            // Any ArgumentException from resolving the X unit, the Y unit type in byte 1 or its
            // stored unit ends the method as a failure.
            try
            {
                XUnit = SenderFactoryLib.rGetXUnits(InputType.InputType);
                YUnitType = _IFactoryConfig.GetYaxisUnitTypeAsKey(SenderData[1]);
                // The stored unit is fixed by unit type, so Temperature counts are read as F
                // whatever the user unit is.
                YUnit = rGetEepromYUnit(YUnitType);
            }
            catch (ArgumentException)
            {
                return true; //unknown YUnitType or sender type.
            }

            // Set base data values
            double[] BaseValues = new double[rSenderTable._MAX_TABLE_SIZE];
            // Base counts start at byte 46, two bytes each, low byte first.
            Double RawVal = Convert.ToDouble(SenderData[46]) + Convert.ToDouble(SenderData[47]) * 256;
            BaseValues[0] = InputType.CalculateValue(RawVal);
            int TablePoints;
            // Reading stops when a converted value repeats the previous one: values 5, 9, 9 keep
            // two points, and a repeat at index 1 still keeps both points.
            for (TablePoints = 1; TablePoints < rSenderTable._MAX_TABLE_SIZE; TablePoints++)
            {
                RawVal = Convert.ToDouble(SenderData[46+(2*TablePoints)]) + Convert.ToDouble(SenderData[47+(TablePoints*2)]) * 256;
                BaseValues[TablePoints] = InputType.CalculateValue(RawVal);
                if (BaseValues[TablePoints] == BaseValues[TablePoints - 1])
                {
                    if (TablePoints ==1)
                        TablePoints++;
                    break;
                }
            }
            double[] BaseData = new double[TablePoints];
            Array.Copy(BaseValues, BaseData, TablePoints);

            // Calculate YData.
            RoYValSpec Spec = _YvalSpecs.GetYValueSpec(YUnitType, YUnit);
            double[] YData = new double[TablePoints];
            for (int i = 0; i < TablePoints; i ++)
            {
                // Y counts start at byte 16 and have no shift field, so they are scaled directly:
                // raw 200 with gain 0.5 and offset -40 gives 60.
                YData[i] = Convert.ToDouble(SenderData[16 + (i * 2)]) + Convert.ToDouble(SenderData[17 + (i * 2)]) * 256;
                YData[i] = YData[i] * Spec.Gain + Spec.Offset;
            }

            //Convert to User YUnit.
            string UserYUnit = SenderFactoryLib.rGetUserYUnit((byte)(SenderData[78] >> 4), YUnitType);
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
            // Byte 76 is carried into the table and written back to the same offset by CreateData.
            Table.sDeviceKey = SenderData[76];
            // A table that fails processing is dropped, and the previous _Table stays.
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
            // Name and checksum are kept even when no table exists.
            _Name = NameAscii;
            _NameChecksum = NameChecksum;

            if (_Table == null)
                return true;

            // Create array to store data in.
            
            Byte[] newData = new Byte[80];
            if (!_Table.IsValid)
                return true;

            newData[0] = _Table.InputType.ControlId;
            // Byte 1 gets the numeric code of the table's unit type, the inverse of the lookup
            // CreateTable does on the same byte.
            newData[1] = (byte)_IFactoryConfig.GetYaxisUnitTypeAsInt(_Table.YUnitType);
            newData[2] = _NameChecksum;

            // Write Name ascii.
            for (int i = 0; i < _Name.Length; i++)
            {
                newData[i + 3] = _Name[i];
            }

            // Get conversion specs from table yunit to unit.
            RoYValSpec YValSpec = _YvalSpecs.GetYValueSpec(_Table.YUnitType, _Table.YUnit);

            // Loop through table and convert each number to raw values.
            double[] YData = _Table.BaseData;
            // BaseData is read as two blocks: Y values in the first MAX_TABLE_SIZE entries and raw
            // base counts in the next _MAX_TABLE_SIZE, written from byte 16 and byte 46
            // respectively.
            for (int i = 0; i < _Table.MAX_TABLE_SIZE; i++)
            {
                // Raw count = (converted value - Offset) / Gain, the inverse of CreateTable's
                // scaling; with gain 0.5 and offset -40 a value of 60 becomes 200.
                double Value = (SenderFactoryLib.ConvertUnits(YData[i], _Table.YUnitType,  _Table.YUnit) - YValSpec.Offset) / YValSpec.Gain;
                newData[16 + (i * 2)] = Numbers.GetLowByte(Value);
                newData[17 + (i * 2)] = Numbers.GetHighByte(Value);
                newData[46 + (i * 2)] = Numbers.GetLowByte(YData[i+rSenderTable._MAX_TABLE_SIZE]);
                newData[47 + (i * 2)] = Numbers.GetHighByte(YData[i+rSenderTable._MAX_TABLE_SIZE]);
            }

            // Create device key byte
            newData[76] = Convert.ToByte(_Table.sDeviceKey);
            // Written for every input type; Get4to20mAOhms reads a zero low and high pair back as
            // 0.
            newData[77] = Numbers.GetLowByte(_Table.CurrentResistorOhms); //only used for current snsrs
            newData[79] = Numbers.GetHighByte(_Table.CurrentResistorOhms);
            // The device key takes the low nibble and the user Y unit code is added into the high
            // nibble, the split CreateTable decodes.
            newData[78] = (byte)(_Table.InputType.DeviceKey & 0x0F);

            // Shift Y yunit and OR with out value
            newData[78] += (byte)(
                SenderFactoryLib.rGetUserYUnit(_Table.YUnit) << 4
                );

            // Assign new data to sender data object.
            _SenderData = newData;

            return false;
        }

        /// <summary>
        /// Rejects 255 in byte 0 or byte 1, then checks name bytes 3 to 15 against the checksum in
        /// byte 2.
        /// </summary>
        private bool rValidateWriteArray(byte[] ArrayRead)
        {
            if (ArrayRead[0] > 254)
                return false;
            if (ArrayRead[1] > 254)
                return false;
            if (!MemChecksumHelper.IsTgCheckSumOk(ArrayRead.Skip(3).Take(13).ToArray(), ArrayRead[2], 1, 0))
                return false;

            return true;
        }
        /// <summary>
        /// Gives the fixed stored unit for each unit type; an unknown type throws
        /// ArgumentException, which CreateTable catches as failure.
        /// </summary>
        internal static string rGetEepromYUnit(string YUnitType)
        {
            switch(YUnitType)
            {
                case "Temperature":
                    return "F";
                case "Pressure":
                    return "PSI";
                case "Level":
                    return "%";
                case "Voltage":
                    return "V";
                case "Current":
                    return "A";
                case "Speed":
                    return "RPM";
                case "Length":
                    return "ft";
                default:
                    throw new ArgumentException("GetEepromYUnit of SenderTable argument is invalid.");
            }
        }
        /// <summary>
        /// A high byte of 255 keeps only the low byte, and a low byte of 0 or 255 there gives 0.
        /// Otherwise the result is high * 256 + low, so low 244 and high 1 give 500, and two zero
        /// bytes give 0.
        /// </summary>
        private int Get4to20mAOhms( byte LowByte, byte HighByte)
        {
            if(HighByte==255) //negative 1 or 2 bytes, assume neg number
            {
                if(LowByte==0 || LowByte==255)
                    return 0;

                return LowByte;
            }
            if (LowByte == 255 && HighByte == 255)
                return 0;
            if (LowByte == 0 && HighByte == 0)
                return 0;

            return (HighByte * 256) + LowByte;
        }
    }
}
