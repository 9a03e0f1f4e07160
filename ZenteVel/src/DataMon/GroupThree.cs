using System;
using System.Collections.Generic;
using System.Text;

using ZenteVel.DataHandlers;
using System.Linq;

namespace ZenteVel.DataMon
{
	/// <summary>
	/// Store data parameter group three data
	/// </summary>
	public class GroupThree : IDataMonGrp
	{
		private readonly byte[] _data;
		private readonly Dictionary<string, Func<Val>> _convert;

		/// <summary>
		/// Decode and store data parameter group three data
		/// </summary>
		public GroupThree(byte[] data)
		{
			_data = data;
			_convert = new Dictionary<string, Func<Val>>()
			{
				{"com_ralsanix_data_RunStatusMsg",   () => DecodeCultureByteArray(_data.Skip(7).Take(18).ToArray()) },
				{"com_ralsanix_data_eveWarnFailMsg", () => DecodeCultureByteArray(_data.Skip(26).Take(18).ToArray()) },
				{"com_ralsanix_data_fail2Msg",       () => DecodeCultureByteArray(_data.Skip(45).Take(18).ToArray()) },
			};
		}

		/// <summary>
		/// Internally uses Encoding.ASCII.GetString.
		/// Cuts the string off at the first zero byte and turns blank space characters into normal spaces.
		/// </summary>
		private static Val DecodeCultureByteArray(byte[] cultureData)
		{
			cultureData = GetBytesToNullTermination(cultureData);
			cultureData = ReplaceTgSpaceChars(cultureData);

			return new CultureStringVal(Encoding.ASCII.GetString(cultureData));
		}

		private static byte[] GetBytesToNullTermination(byte[] ascii)
		{
			// With no zero byte, the whole field is kept as 18 characters.
			int stringIndexStop = Array.FindIndex(ascii, val => val == 0); //Cut off at the first null byte
			byte[] returnData;

			if (stringIndexStop >= 0)
			{
				returnData = new byte[stringIndexStop];
				Array.Copy(ascii, 0, returnData, 0, stringIndexStop);
			}
			else
			{
				// This returns the same array, so ReplaceTgSpaceChars changes it in place; the
				// arrays made by Skip/Take are new, so the message itself is left unchanged.
				returnData = ascii;
			}

			return returnData;
		}

		private static byte[] ReplaceTgSpaceChars(byte[] ascii)
		{
			for (int i = 0; i < ascii.Length; ++i)
			{
				if ((ascii[i] == 0x7D) || (ascii[i] == 0x7F)) //ASCII 125 and ASCII 127 are sent as blank spaces
				{
					ascii[i] = 0x20; //We are changing the blank spaces to normal ASCII spaces
				}
			}
			return ascii;
		}
		public Val GetDataParameter(string key)
		{
			if (_convert.TryGetValue(key, out Func<Val> val))
			{
				return val();
			}
			else
			{
				return null;
			}
		}

		public Val GetVal(ConfigSettings.Evaluation.PropertyId Property)
		{
			return null;
		}
	}

}
