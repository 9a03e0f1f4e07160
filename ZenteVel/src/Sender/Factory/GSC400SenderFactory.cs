using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Sender.Table;
using ZenteVel.Memory.Checksum;
using ZenteVel.Sender.InputType;
using ZenteVel.Utility;
using ZenteVel.Units;
using ZenteVel.Sender.YvalSpec;

namespace ZenteVel.Sender.Factory
{
    public class GSC400SenderFactory : ISenderTableFactory
    {
        private SenderYValSpecs _YvalSpecs;
        private UnitSystem _InternalUnitSystem;
        private ISenderFactoryConfig _IFactoryConfig;

        //Create Data
        private byte[] _SenderData;
        private gSenderTable _Table;
        //Create Table
        private byte[] _Name;
        private byte _NameChecksum;

        public GSC400SenderFactory(SenderYValSpecs YvalSpecs,
                                   UnitSystem InternalUnitSystem,
                                   ISenderFactoryConfig FactoryConfig)
        {
            _YvalSpecs = YvalSpecs;
            _InternalUnitSystem = InternalUnitSystem;
            _IFactoryConfig = FactoryConfig;
            
        }

        public SenderTable Table 
        { 
            get => _Table;
            // Tables of any other type are wrapped and processed at once with the factory's specs.
            // gSenderTable instances are taken as they are.
            set 
            {
                if (value == null)
                {
                    _Table = null;
                    return;
                }

                if (value is gSenderTable)
                {
                    _Table = value as gSenderTable;
                }
                else
                {
                    _Table = new gSenderTable(value);
                    _Table.Process(_YvalSpecs);
                }
            }
        }

        public byte[] SenderName 
        {
            get => _Name;
            set
            {
                if (_Name != value)
                    _Name = value;
            }
        }

        public byte[] SenderData => _SenderData;

        public UnitSystem InternalUnitSystem 
        {
            get => _InternalUnitSystem;
            set
            {
                if (value != _InternalUnitSystem)
                    _InternalUnitSystem = value;
            }
        }
        /// <summary>
        /// Creates a sender panel from an array of data stored in the _Sender spec.
        /// </summary>
        public bool CreateTable(byte[] SenderData)
        {
            //Validate Array
            if (gValidateWriteArray(SenderData) == false)
            {
                // Returns true on failure and false on success, here and in CreateData.
                return true;
            }

            //Get the type from the input device key.
            AnalogInputType Type = _IFactoryConfig.GetInputTypeForSender(SenderData[58]);
            if (Type == null)
            {
                //couldn't find a matching input type.
                return true;
            }

            //SENDER NAME
            byte[] Name = new byte[13];

            for (int i = 0; i < Name.Length; i++)
            {
                Name[i] = SenderData[i + 3];
            }
            _Name = Name;
            SenderType SenderType = Type.InputType;
            string YUnitType;
            string XUnit;
            string YUnit;
            try
            {
                XUnit = SenderFactoryLib.rGetXUnits(SenderType);
                YUnitType = _IFactoryConfig.GetYaxisUnitTypeAsKey(SenderData[1]);
                // Y values are stored in the unit that CreateData converts them to.
                YUnit = TgSenderFactory.rGetEepromYUnit(YUnitType);
            }
            catch (ArgumentException)
            {
                return true; //unknown YUnitType or sender type.
            }
            // 16-bit little-endian value in tenths. Example: bytes 0xE8 and 0x03 give 1000, which
            // is 100.0.
            double XSize = (Convert.ToDouble(SenderData[50]) + (Convert.ToDouble(SenderData[51]) * 256)) / 10;
            double ToXStart = (Convert.ToDouble(SenderData[52]) + (Convert.ToDouble(SenderData[53]) * 256)) / 10;
            double[] X = new double[gSenderTable._MAX_TABLE_SIZE];
            for (int i = 0; i < gSenderTable._MAX_TABLE_SIZE; i++)
            {
                // X points are evenly spaced ADC steps, converted back to sender units.
                X[i] = Type.CalculateValue(ToXStart + (XSize * i));
            }

            double[] Y = new double[gSenderTable._MAX_TABLE_SIZE];
            for (int i = 0; i < gSenderTable._MAX_TABLE_SIZE; i++)
            {
                // 17 Y values sit at bytes 16-49, each a little-endian value in tenths.
                Y[i] = (Convert.ToDouble(SenderData[16 + i * 2]) + (Convert.ToDouble(SenderData[16 + i * 2 + 1]) * 256)) / 10;
            }

            var Table = new gSenderTable(SenderType, YUnitType, XUnit, YUnit, X, Y, gSenderTable._MAX_TABLE_SIZE, new List<AnalogInputType> { Type });
            Table.sDeviceKey = SenderData[56];

            _Table = Table;
            return false;
        }

        /// <summary>
        /// Creates a byte array based on the Sender panel values which have been entered by the customer.
        /// </summary>
        /// <returns></returns>
        public bool CreateData(byte[] NameAscii, byte NameChecksum)
        {
            _Name = NameAscii;
            _NameChecksum = NameChecksum;

            if (_Table == null)
            {
                return true;
            }

            // Layout: 0 control id, 1 Y unit type, 2 name checksum, 3-15 name, 16-49 Y values, 50-55
            // three ADC values, 56 device key, 57 resistor ohms, 58 input device key.
            byte[] BytesToWrite = new byte[59];

            //Validate the Data
            if (!_Table.IsValid)
            {
                return true;
            }

            BytesToWrite[0] = _Table.InputType.ControlId;
            BytesToWrite[1] = (byte)_IFactoryConfig.GetYaxisUnitTypeAsInt(_Table.YUnitType);
            BytesToWrite[2] = _NameChecksum;
            for (int i = 0; i < _Name.Length; i++)
            {
                BytesToWrite[i + 3] = _Name[i];
            }

            var BaseData = _Table.BaseData;

            for (int i = 0; i < _Table.MAX_TABLE_SIZE; i++)
            {
                //Convert to the units stored in the device, in tenths.
                double TempVal = SenderFactoryLib.ConvertUnits(
                                                    BaseData[i], 
                                                    _Table.YUnitType, 
                                                    _Table.YUnit) * 10;
                BytesToWrite[16 + (i * 2)] = Numbers.GetLowByte(TempVal);
                BytesToWrite[16 + (i * 2) + 1] = Numbers.GetHighByte(TempVal);
            }

            //No conversion for this variable since it has no units.
            BytesToWrite[50] = Numbers.GetLowByte(BaseData[17] * 10);
            BytesToWrite[51] = Numbers.GetHighByte(BaseData[17] * 10);

            BytesToWrite[52] = Numbers.GetLowByte(BaseData[18] * 10);
            BytesToWrite[53] = Numbers.GetHighByte(BaseData[18] * 10);

            BytesToWrite[54] = Numbers.GetLowByte(BaseData[19] * 10);
            BytesToWrite[55] = Numbers.GetHighByte(BaseData[19] * 10);

            // Convert.ToByte throws OverflowException for values above 255.
            BytesToWrite[56] = Convert.ToByte(_Table.sDeviceKey);
            BytesToWrite[57] = Convert.ToByte(_Table.CurrentResistorOhms);
            BytesToWrite[58] = Convert.ToByte(_Table.InputType.DeviceKey);

            _SenderData = BytesToWrite;
            return false;

        }

        private bool gValidateWriteArray(byte[] ArrayRead)
        {
            if (ArrayRead.Length != 59)
            {
                return false;
            }

            //Verify the maximum control Id is 03 as that is the maximum currently defined master control for the smallest device.
            if (ArrayRead[0] > 03)
            {
                return false;
            }

            if (ArrayRead[1] > 04)
            {
                return false;
            }

            //Check for valid checksum
            if (MemChecksumHelper.IsTgCheckSumOk(ArrayRead.Skip(3).Take(13).ToArray(), ArrayRead[2], 1, 0) == false)
            {
                return false;
            }

            if (ArrayRead[56] > 254)
            {
                return false;
            }

            //check for bad Resistor and device Id in data
            if (ArrayRead[57] > 254)
            {
                return false;
            }
            if (ArrayRead[58] > 254)
            {
                return false;
            }
            return true;
        }
    }
}
