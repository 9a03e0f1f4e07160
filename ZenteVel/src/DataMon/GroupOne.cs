/*
 * Decodes one group-one message from its raw byte array on demand: each parameter key maps to a
 * lambda that reads a little-endian field, scales it and wraps it with a unit. GetDataParameter
 * runs the lambda on every lookup, so nothing is parsed until a key is asked for. DataMonProtocol
 * builds it in SaveFrame, passing the temperature and flow-rate units taken from group zero or its
 * "F" and "gph" defaults, and DataFrame queries it after group zero.
 */
using System;
using System.Collections.Generic;

using ZenteVel.DataHandlers;

namespace ZenteVel.DataMon
{
	/// <summary>
	/// Process and store group one parameter data
	/// </summary>
	public class GroupOne : IDataMonGrp
	{
		/// <summary>
		/// The array is stored as given, so the lambdas read its bytes at lookup time, not at
		/// construction.
		/// </summary>
		private readonly byte[] _data;
		private readonly Dictionary<string, Func<Val>> _convert;
		/// <summary>
		/// Only the oilTemp entry uses this unit; the fuelEconomyRate entry uses the flow-rate
		/// unit.
		/// </summary>
		private readonly string _temperatureUnit;
		private readonly string _flowRateUnit;

		/// <summary>
		/// Var holders for data msg
		/// </summary>
		public GroupOne(byte[] data, string temperatureUnit, string flowRateUnit)
		{
			_data = data;
			_temperatureUnit = temperatureUnit;
			_flowRateUnit = flowRateUnit;

			// Most 16-bit fields are low byte first, then tenths: bytes 7 = 0xE6 and 8 = 0x04 give
			// 230 + 1024 = 1254, so 125.4 V. Power factor maps raw 16384 to 0.0 and 32768 to 1.0,
			// and engine torque subtracts 125 without scaling.
			_convert = new Dictionary<string, Func<Val>>()
			{
				{"com_ralsanix_data_acVoltConfig", SetAcConfig },
				{"com_ralsanix_data_acCurrentEn",        () => new BoolVal(Convert.ToBoolean((_data[1] >> 4) & 0x01))},
				{"com_ralsanix_data_acPwrDisEn",         () => new BoolVal(Convert.ToBoolean((_data[1] >> 6) & 0x01))},
				{"com_ralsanix_data_acSingle3WireLine",  () => new BoolVal(Convert.ToBoolean((_data[1] >> 7) & 0x01))},
				{"com_ralsanix_data_phAVoltage",		() => new QuantityVal((_data[ 7] + (_data[ 8] << 8)) / 10.0, "V")},
				{"com_ralsanix_data_phBVoltage",		() => new QuantityVal((_data[ 9] + (_data[10] << 8)) / 10.0, "V")},
				{"com_ralsanix_data_phCVoltage",		() => new QuantityVal((_data[11] + (_data[12] << 8)) / 10.0, "V")},
				
				{"com_ralsanix_data_phACurrent",		() => new QuantityVal((_data[13] + (_data[14] << 8)) / 10.0, "A")},
				{"com_ralsanix_data_phBCurrent",		() => new QuantityVal((_data[15] + (_data[16] << 8)) / 10.0, "A")},
				{"com_ralsanix_data_phCCurrent",		() => new QuantityVal((_data[17] + (_data[18] << 8)) / 10.0, "A")},
				{"com_ralsanix_data_acFreq",         () => new QuantityVal((_data[19] + (_data[20] << 8)) / 10.0, "Hz")},
				
				{"com_ralsanix_data_acPwrFactor",	() => new QuantityVal((_data[21] + (_data[22] << 8)) / 16384.0 - 1.0, " ")},
				{"com_ralsanix_data_acRealPwr",      () => new QuantityVal((_data[23] + (_data[24] << 8)) / 10.0, "kW")},
				{"com_ralsanix_data_acApparentPwr",  () => new QuantityVal((_data[25] + (_data[26] << 8)) / 10.0, "kVA")},
				{"com_ralsanix_data_acReactivePwr",  () => new QuantityVal((_data[27] + (_data[28] << 8)) / 10.0, "kvar")},
				
				{"com_ralsanix_data_sootPercent",    () => new QuantityVal((_data[31] + (_data[32] << 8)) / 10.0, "%")},
				{"com_ralsanix_data_ashPercent",		() => new QuantityVal((_data[33] + (_data[34] << 8)) / 10.0, "%")},
				{"com_ralsanix_data_timeSinceLastRegen",() => new QuantityVal((long)(_data[35] + (_data[36] << 8) + (_data[37] << 16) + (_data[38] << 24)) / 10.0, "hr")}, //Has potential to overflow
				
				{"com_ralsanix_data_exhaustGasTemp", () => new QuantityVal((_data[39] + (_data[40] << 8)) / 10.0, "C")},
				{"com_ralsanix_data_defLevel",       () => new QuantityVal((_data[41] + (_data[42] << 8)) / 10.0, "%")},
				{"com_ralsanix_data_defTemp",        () => new QuantityVal((_data[43] + (_data[44] << 8)) / 10.0, "C")},
				{"com_ralsanix_data_engineTorquePercent",	() => new QuantityVal((_data[45] + (_data[46] << 8)) - 125.0, "%")},
				
				{"com_ralsanix_data_DpfGasTemp",     () => new QuantityVal((_data[47] + (_data[48] << 8)) / 10.0, "C")},
				{"com_ralsanix_data_engineLoadPercent",		() => new QuantityVal((_data[49] + (_data[50] << 8)), "%")},
				{"com_ralsanix_data_ambientTemp",    () => new QuantityVal((_data[51] + (_data[52] << 8)) / 10.0, "F")},
				{"com_ralsanix_data_fuelEconomyRate",() => new QuantityVal((_data[53] + (_data[54] << 8)) / 10.0, _flowRateUnit)},
				{"com_ralsanix_data_oilTemp",        () => new QuantityVal((_data[55] + (_data[56] << 8)) / 10.0, _temperatureUnit)}
			};

		}

		/// <summary>
		/// Determine the correct AC configuration
		/// </summary>
		private Val SetAcConfig()
		{
			string memberName;
			const string enumName = "com_ralsanix_EnumType_AcConfig"; //Hard coded. If this changes, it must be updated.

			var availibleOptions = new List<string>
			{
				"com_ralsanix_EnumMember_AcConfig_Unknown",
				"com_ralsanix_EnumMember_AcConfig_Disable",
				"com_ralsanix_EnumMember_AcConfig_2wireSingle",
				"com_ralsanix_EnumMember_AcConfig_3wireSingle",
				"com_ralsanix_EnumMember_AcConfig_3wire3phase",
				"com_ralsanix_EnumMember_AcConfig_4wire3phase",
				"com_ralsanix_EnumMember_AcConfig_4wireDelta"
			};

			// Only the low four bits of byte 1 pick the configuration; bits 4, 6 and 7 feed the
			// boolean entries. Values 0 to 5 select list entries 1 to 6, so byte 1 = 0x13 gives
			// low bits 3 and entry 4; values 6 to 15 fall to Unknown.
			switch (_data[1] & 0x0F)
			{
				case 0x00:
					{
						memberName = availibleOptions[1];
						break;
					}
				case 0x01:
					{
						memberName = availibleOptions[2];
						break;
					}
				case 0x02:
					{
						memberName = availibleOptions[3];
						break;
					}
				case 0x03:
					{
						memberName = availibleOptions[4];
						break;
					}
				case 0x04:
					{
						memberName = availibleOptions[5];
						break;
					}
				case 0x05:
					{
						memberName = availibleOptions[6];
						break;
					}

				default:
					{
						memberName = availibleOptions[0];
						break;
					}
			}

			// The whole option list goes with the chosen member name.
			return new CultureEnumVal(memberName, enumName, availibleOptions);
		}

		public Val GetDataParameter(string key)
		{
			// An unknown key returns null, which lets DataFrame.GetDataParameter move on to the
			// next group; a null key makes the dictionary lookup throw ArgumentNullException.
			if (_convert.TryGetValue(key, out Func<Val> val))
			{
				return val();
			}
			else
			{
				return null;
			}

		}

		/// <summary>
		/// Returns null for every property; the frame's time comes from DataFrame.GetVal.
		/// </summary>
		public Val GetVal(ConfigSettings.Evaluation.PropertyId Property)
		{
			return null;
		}
	}

}
