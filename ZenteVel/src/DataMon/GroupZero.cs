/*
 * Decodes one fixed 63-byte status frame into named Val objects on demand. The constructor keeps
 * the array and fills a dictionary that maps each parameter key to a function reading the bits or
 * bytes it needs. For three paired readings it then decides whether each byte pair holds a sensor
 * value or a switch state, and adds only the matching key. GetDataParameter looks a key up and
 * runs its function, so most values are decoded at lookup time from the stored bytes, while the
 * three paired readings are fixed when the object is built. Unknown keys give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;

namespace ZenteVel.DataMon
{
    public class GroupZero : IDataMonGrp
    {
        public GroupZero(byte[] data)
        {
            // Any length other than 63 throws before anything is stored, and a null array fails at
            // the Length read with a NullReferenceException.
            if (data.Length != 63)
                throw new ArgumentOutOfRangeException(nameof(data), "Should be exactly 63 byte in length.");
            // The array is kept by reference, not copied, and the dictionary functions read it
            // only when called, so later changes to the caller's array change what later lookups
            // return.
            _data = data;

            // Each entry builds a new Val on every lookup. Shifts bind tighter than masks, so
            // _data[3] >> 2 & 3 is bits 2 and 3 of byte 3. Multi-byte numbers are little-endian:
            // setSpeed with bytes 0xE8, 0x03 gives 0x03E8 = 1000 RPM, and engineHours with 0x10,
            // 0x27, 0x00, 0x00 gives 10000 / 10 = 1000.0 hr. The short cast on maintenanceTime
            // makes that pair signed, so 0x10, 0x80 gives -32752 hr. activeDtc1 copies bytes 7 to
            // 10 into a new four-byte array.
            _convert = new Dictionary<string, Func<Val>>
            {
                {"com_ralsanix_data_currentState", SetCurrentState},
                {"com_ralsanix_data_dpfMode", SetDpfMode},
                {"com_ralsanix_data_temperatureUnit", () => new UnitVal(
                    (_data[2] & 1 << 4) == 1 << 4 ? "C" : "F")},
                {"com_ralsanix_data_pressureUnit", () => new UnitVal(
                    (_data[2] & 1 << 5) == 1 << 5 ? "PSI" : "kPa")},
                {"com_ralsanix_data_fluidFlowRateUnit", () => new UnitVal(
                    (_data[2] & 1 << 6) == 1 << 6 ? "L/h" : "gph")},
                {"com_ralsanix_data_regenIcon", () => SetGenericOffSolidBlinkLampEnum(_data[3] & 3)},
                {"com_ralsanix_data_defIcon", () => SetGenericOffSolidBlinkLampEnum(_data[3] >> 2 & 3)},
                {"com_ralsanix_data_hestLampIcon", () => new BoolVal(Convert.ToBoolean(_data[3] >> 4 & 1))},
                {"com_ralsanix_data_inhibitLampIcon", () => new BoolVal(Convert.ToBoolean(_data[3] >> 5 & 1))},
                {"com_ralsanix_data_checkEngineIcon", () => new BoolVal(Convert.ToBoolean(_data[3] >> 6 & 1))},
                {"com_ralsanix_data_yanmarNcdErrorIcon", () => new BoolVal(Convert.ToBoolean(_data[3] >> 7 & 1))},
                {"com_ralsanix_data_stopIcon", () => new BoolVal(Convert.ToBoolean(_data[4] & 1))},
                {"com_ralsanix_data_downKwIcon", () => new BoolVal(Convert.ToBoolean(_data[4] >> 1 & 1))},
                {"com_ralsanix_data_activeDtc1", () => new J1939DtcVal(_data.Skip(7).Take(4).ToArray())},
                {"com_ralsanix_data_switchOut1", () => new BoolVal(Convert.ToBoolean(_data[11] & 1))},
                {"com_ralsanix_data_switchOut2", () => new BoolVal(Convert.ToBoolean(_data[11] >> 1 & 1))},
                {"com_ralsanix_data_switchOut3", () => new BoolVal(Convert.ToBoolean(_data[11] >> 2 & 1))},
                {"com_ralsanix_data_switchOut4", () => new BoolVal(Convert.ToBoolean(_data[11] >> 3 & 1))},
                {"com_ralsanix_data_switchOut5", () => new BoolVal(Convert.ToBoolean(_data[11] >> 4 & 1))},
                {"com_ralsanix_data_switchOut6", () => new BoolVal(Convert.ToBoolean(_data[11] >> 5 & 1))},
                {"com_ralsanix_data_switchOut7", () => new BoolVal(Convert.ToBoolean(_data[11] >> 6 & 1))},
                {"com_ralsanix_data_switchOut8", () => new BoolVal(Convert.ToBoolean(_data[11] >> 7 & 1))},
                {"com_ralsanix_data_switchOut9", () => new BoolVal(Convert.ToBoolean(_data[12] & 1))},
                {"com_ralsanix_data_switchOut10", () => new BoolVal(Convert.ToBoolean(_data[12] >> 1 & 1))},
                {"com_ralsanix_data_switchIn1Mode", () => new BoolVal(Convert.ToBoolean(_data[13] & 1))},
                {"com_ralsanix_data_switchIn2Mode", () => new BoolVal(Convert.ToBoolean(_data[13] >> 1 & 1))},
                {"com_ralsanix_data_switchIn3Mode", () => new BoolVal(Convert.ToBoolean(_data[13] >> 2 & 1))},
                {"com_ralsanix_data_switchIn4Mode", () => new BoolVal(Convert.ToBoolean(_data[13] >> 3 & 1))},
                {"com_ralsanix_data_switchIn5Mode", () => new BoolVal(Convert.ToBoolean(_data[13] >> 4 & 1))},
                {"com_ralsanix_data_switchIn6Mode", () => new BoolVal(Convert.ToBoolean(_data[13] >> 5 & 1))},
                {"com_ralsanix_data_switchIn7Mode", () => new BoolVal(Convert.ToBoolean(_data[13] >> 6 & 1))},
                {"com_ralsanix_data_switchIn8Mode", () => new BoolVal(Convert.ToBoolean(_data[13] >> 7 & 1))},
                {"com_ralsanix_data_switchIn9Mode", () => new BoolVal(Convert.ToBoolean(_data[14] & 1))},
                {"com_ralsanix_data_switchIn10Mode", () => new BoolVal(Convert.ToBoolean(_data[14] >> 1 & 1))},
                {"com_ralsanix_data_switchIn11Mode", () => new BoolVal(Convert.ToBoolean(_data[14] >> 2 & 1))},
                {"com_ralsanix_data_switchIn12Mode", () => new BoolVal(Convert.ToBoolean(_data[14] >> 3 & 1))},
                {"com_ralsanix_data_switchIn1", () => new BoolVal(Convert.ToBoolean(_data[15] & 1))},
                {"com_ralsanix_data_switchIn2", () => new BoolVal(Convert.ToBoolean(_data[15] >> 1 & 1))},
                {"com_ralsanix_data_switchIn3", () => new BoolVal(Convert.ToBoolean(_data[15] >> 2 & 1))},
                {"com_ralsanix_data_switchIn4", () => new BoolVal(Convert.ToBoolean(_data[15] >> 3 & 1))},
                {"com_ralsanix_data_switchIn5", () => new BoolVal(Convert.ToBoolean(_data[15] >> 4 & 1))},
                {"com_ralsanix_data_switchIn6", () => new BoolVal(Convert.ToBoolean(_data[15] >> 5 & 1))},
                {"com_ralsanix_data_switchIn7", () => new BoolVal(Convert.ToBoolean(_data[15] >> 6 & 1))},
                {"com_ralsanix_data_switchIn8", () => new BoolVal(Convert.ToBoolean(_data[15] >> 7 & 1))},
                {"com_ralsanix_data_switchIn9", () => new BoolVal(Convert.ToBoolean(_data[16] & 1))},
                {"com_ralsanix_data_switchIn10", () => new BoolVal(Convert.ToBoolean(_data[16] >> 1 & 1))},
                {"com_ralsanix_data_switchIn11", () => new BoolVal(Convert.ToBoolean(_data[16] >> 2 & 1))},
                {"com_ralsanix_data_switchIn12", () => new BoolVal(Convert.ToBoolean(_data[16] >> 3 & 1))},
                {"com_ralsanix_data_setSpeed", () => new QuantityVal(_data[17] + (_data[18] << 8), "RPM")},
                {"com_ralsanix_data_engineHours", () => new QuantityVal(
                    (_data[19] + (_data[20] << 8) + (_data[21] << 16) + (_data[22] << 24)) / 10d, "hr")},
                {"com_ralsanix_data_currentRunTime", () => new QuantityVal((_data[23] + (_data[24] << 8)) / 10d, "hr")},
                {"com_ralsanix_data_maintenanceTime", () => new QuantityVal((short) (data[25] + (data[26] << 8)), "hr")},
                {"com_ralsanix_data_engineSpeed", () => new QuantityVal((_data[27] + (_data[28] << 8)) / 10d, "RPM")},
                {"com_ralsanix_data_batteryVoltage", () => new QuantityVal((_data[29] + (_data[30] << 8)) / 10d, "V")},
                {"com_ralsanix_data_auxSensor1", () => Set16bitDouble(_data[37], _data[38])},
                {"com_ralsanix_data_auxSensor2", () => Set16bitDouble(_data[39], _data[40])},
                {"com_ralsanix_data_auxSensor3", () => Set16bitDouble(_data[41], _data[42])},
                {"com_ralsanix_data_auxSensor4", () => Set16bitDouble(_data[43], _data[44])},
                {"com_ralsanix_data_auxSensor5", () => Set16bitDouble(_data[45], _data[46])},
                {"com_ralsanix_data_auxSensor6", () => Set16bitDouble(_data[47], _data[48])},
                {"com_ralsanix_data_auxSensor7", () => Set16bitDouble(_data[49], _data[50])},
                {"com_ralsanix_data_auxSensor8", () => Set16bitDouble(_data[51], _data[52])},
                {"com_ralsanix_data_auxSensor9", () => Set16bitDouble(_data[53], _data[54])},
                {"com_ralsanix_data_auxSensor10", () => Set16bitDouble(_data[55], _data[56])}
            };

            // These calls must come after the dictionary is built, because they invoke the unit
            // entries and add keys to it. The unit is read from byte 2: bit 4 set gives "C" and
            // clear gives "F", so 0x10 yields "C".
            SwitchOrSender("com_ralsanix_data_engTemp", (string) _convert["com_ralsanix_data_temperatureUnit"].Invoke().ValueObj,
                "com_ralsanix_data_engTempSw", _data[31], _data[32]);
            // Bit 5 of byte 2 picks the pressure unit: set gives "PSI", clear gives "kPa".
            SwitchOrSender("com_ralsanix_data_oilPress", (string) _convert["com_ralsanix_data_pressureUnit"].Invoke().ValueObj,
                "com_ralsanix_data_oilPressSw", _data[33], _data[34]);
            // Fuel level has no unit flag in the frame and is always reported in percent.
            SwitchOrSender("com_ralsanix_data_fuelLvl", "%", "com_ralsanix_data_fuelLvlSw", _data[35], _data[36]);
        }

        private readonly byte[] _data;
        /// <summary>
        /// After construction this holds the literal's entries plus exactly one key from each of
        /// the three SwitchOrSender pairs.
        /// </summary>
        private readonly Dictionary<string, Func<Val>> _convert;

        /// <summary>
        /// Decides whether a byte pair is a switch state or a scaled sensor reading and registers
        /// the result under the key for that reading only, leaving the other key absent.
        /// </summary>
        private void SwitchOrSender(string senderKey, string unit, string switchKey, byte lsB, byte msB)
        {
            Val data;
            string key;
            // A switch state is marked by a high byte of 0xFF with a low byte of 0x00, 0x01 or
            // 0xF0. For example, 0x01, 0xFF becomes the High switch state, while 0xFF, 0x00 falls
            // through as a sender reading of 255 / 10 = 25.5.
            if (msB == 0xFF && (lsB == 0x00 || lsB == 0x01 || lsB == 0xF0))
            {
                key = switchKey;
                data = CreateSensorSwitchEnum(lsB);
            }
            else
            {
                key = senderKey;
                // Example: low byte 0x2C and high byte 0x01 give 300 / 10 = 30.0 in the given
                // unit.
                data = new QuantityVal((lsB + (msB << 8)) / 10d, unit);
            }

            // The Val is computed now and captured, so every lookup of this key returns the same
            // instance. Add throws on an existing key, which is why each call passes its own
            // distinct pair of keys.
            _convert.Add(key, () => data);
        }

        /// <summary>
        /// Maps a switch low byte to one of the three SensorSwitch tags and wraps it with the full
        /// list of members.
        /// </summary>
        private Val CreateSensorSwitchEnum(byte lsB)
        {
            const string enumType = "com_ralsanix_EnumType_SensorSwitch";
            var enumValues = new List<string>
            {
                "com_ralsanix_EnumType_SensorSwitch_Low",
                "com_ralsanix_EnumType_SensorSwitch_High",
                "com_ralsanix_EnumType_SensorSwitch_Indeterminate"
            };
            string enumTag;
            switch (lsB)
            {
                case 0x00:
                    enumTag = enumValues[0];
                    break;
                case 0x01:
                    enumTag = enumValues[1];
                    break;
                // 0xF0 lands here and gives Indeterminate; SwitchOrSender only sends 0x00, 0x01 or
                // 0xF0.
                default:
                    enumTag = enumValues[2];
                    break;
            }

            return new CultureEnumVal(enumTag, enumType, enumValues);
        }

        /// <summary>
        /// Reads the state flags in byte 1 and picks a single state by a fixed priority.
        /// </summary>
        private Val SetCurrentState()
        {
            const string enumType = "com_ralsanix_EnumType_CurrentState";

            var enumValues = new List<string>
            {
                "com_ralsanix_EnumMember_CurrentState_Unknown",
                "com_ralsanix_EnumMember_CurrentState_Idle",
                "com_ralsanix_EnumMember_CurrentState_Failure",
                "com_ralsanix_EnumMember_CurrentState_Off",
                "com_ralsanix_EnumMember_CurrentState_Auto",
                "com_ralsanix_EnumMember_CurrentState_Cooldown",
                "com_ralsanix_EnumMember_CurrentState_Shutdown",
                "com_ralsanix_EnumMember_CurrentState_Running"
            };

            // Stays Unknown when none of the tested bits are set, for example when byte 1 is 0x00
            // or 0x10, because bit 4 is never tested.
            string enumTag = enumValues[0];

            // Order sets priority: Failure (bit 1) wins over every other flag, and Idle (bit 0) is
            // tested last. So 0x81 gives Running, because bit 7 is tested before bit 0.
            if ((_data[1] & 1 << 1) == 1 << 1)
                enumTag = enumValues[2];
            else if ((_data[1] & 1 << 2) == 1 << 2)
                enumTag = enumValues[3];
            else if ((_data[1] & 1 << 3) == 1 << 3)
                enumTag = enumValues[4];
            else if ((_data[1] & 1 << 5) == 1 << 5)
                enumTag = enumValues[5];
            else if ((_data[1] & 1 << 6) == 1 << 6)
                enumTag = enumValues[6];
            else if ((_data[1] & 1 << 7) == 1 << 7)
                enumTag = enumValues[7];
            else if ((_data[1] & 1) == 1)
                enumTag = enumValues[1];

            return new CultureEnumVal(enumTag, enumType, enumValues);
        }

        private Val SetDpfMode()
        {
            const string enumType = "com_ralsanix_EnumType_DpfMode";

            var enumValues = new List<string>
            {
                "com_ralsanix_EnumMember_DpfMode_Unknown",
                "com_ralsanix_EnumMember_DpfMode_RegenInhibit",
                "com_ralsanix_EnumMember_DpfMode_AutoRegen",
                "com_ralsanix_EnumMember_DpfMode_ForceRegen"
            };
            string enumTag;
            // Only the low nibble is examined, because the unit flags share byte 2. For example,
            // 0x12 gives ForceRegen here while the temperature unit reads "C".
            switch ((byte) (_data[2] & 0x0F))
            {
                case 0x00:
                    enumTag = enumValues[1];
                    break;
                case 0x01:
                    enumTag = enumValues[2];
                    break;
                case 0x02:
                    enumTag = enumValues[3];
                    break;
                // Nibble values 3 to 15 give Unknown.
                default:
                    enumTag = enumValues[0];
                    break;
            }

            return new CultureEnumVal(enumTag, enumType, enumValues);
        }

        private static Val Set16bitDouble(byte pos1, byte pos2)
        {
            // Unsigned and unscaled: bytes 0x34, 0x12 give 4660, and the range is 0 to 65535.
            return new DoubleVal(pos1 + (pos2 << 8));
        }

        /// <summary>
        /// Expects a two-bit field from byte 3, so value is 0 to 3.
        /// </summary>
        private static Val SetGenericOffSolidBlinkLampEnum(int value)
        {
            const string enumType = "com_ralsanix_EnumTypeGeneric_OffOnBlinkLamp";
            var enumValues = new List<string>
            {
                "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Unknown",
                "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Off",
                "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Solid",
                "com_ralsanix_EnumMemberGeneric_OffOnBlinkLamp_Blink"
            };
            string enumTag;
            // The codes are shifted against the list order: 0 is Off, 1 Solid, 2 Blink, and 3 or
            // anything else is Unknown.
            switch (value)
            {
                case 0x00:
                    enumTag = enumValues[1];
                    break;
                case 0x01:
                    enumTag = enumValues[2];
                    break;
                case 0x02:
                    enumTag = enumValues[3];
                    break;
                default:
                    enumTag = enumValues[0];
                    break;
            }

            return new CultureEnumVal(enumTag, enumType, enumValues);
        }

        public Val GetDataParameter(string key)
        {
            // The stored function runs on every call, so a value built from the stored bytes
            // reflects the array's contents at that moment.
            if (_convert.TryGetValue(key, out var value))
                return value();
            // This also covers whichever key of a switch or sender pair was not added in the
            // constructor.
            return null; // unknown datamon key
        }

        public Val GetVal(PropertyId Property)
        {
            // Returns null for every property, so frame values can be read only through
            // GetDataParameter.
            return null;
        }
    }
}
