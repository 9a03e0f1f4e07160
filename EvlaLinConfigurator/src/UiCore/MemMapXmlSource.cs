/*
 * Turns one MemoryMap XML element into sMem descriptors and a checksum object. GetAllMems takes
 * every descendant Mem, while GetSettingMems takes only the direct children. Both go through
 * GetMemElementData, which parses attributes with the invariant culture and leaves missing fields
 * at the sMem defaults. GetChecksum chooses a checksum type from the first child of the Checksum
 * element and falls back to NoChecksum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Globalization;
using ZenteVel.ConfigMng;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;


namespace EvlaLinConfigurator.UiCore
{
	public class MemMapXmlSource : ISettingMemMapSource
	{
		#region Private
		private XElement _MemMapDataSource;

        /// <summary>
        /// Returns an empty list for null input. A missing Address becomes 0, since
        /// Convert.ToInt32(null) is 0, and non-numeric text throws FormatException. For example,
        /// Address="16" NumOfBytes="2" gives Address 16 and NumOfBytes 2.
        /// </summary>
        public static List<sMem> GetMemElementData(List<XElement> MemXmlList)
		{
			var ret = new List<sMem>();
			if (MemXmlList == null)
			{
				return ret;
			}
			ret.Capacity = MemXmlList.Count;
			foreach (var mem in MemXmlList)
			{
				var tmp = new sMem();

				tmp.Address = Convert.ToInt32(ConfigSource.GetAttribute(mem, "Address"), CultureInfo.InvariantCulture);

				var nob = ConfigSource.GetAttribute(mem, "NumOfBytes");
				if (nob != null)
				{
					tmp.NumOfBytes = Convert.ToInt32(nob, CultureInfo.InvariantCulture);
				}

				var StartBit = ConfigSource.GetAttribute(mem, "StartBit");
				if (StartBit != null)
				{
					// StartBit and NumOfBits are bytes, so values above 255 throw
					// OverflowException.
					tmp.StartBit = Convert.ToByte(StartBit, CultureInfo.InvariantCulture);
				}

				var NumOfBits = ConfigSource.GetAttribute(mem, "NumOfBits");
				if (NumOfBits != null)
				{
					tmp.NumOfBits = Convert.ToByte(NumOfBits, CultureInfo.InvariantCulture);
				}

				var msb = ConfigSource.GetAttribute(mem, "msb");
				if (msb != null)
				{
					// Only "bit0", in any case, changes msb; any other value keeps the default.
					// MSB below works the same way with "First".
					if (msb.Equals("bit0", StringComparison.OrdinalIgnoreCase))
					{
						tmp.msb = MSbEnum.bit0;
					}
				}

                var MSB = ConfigSource.GetAttribute(mem, "MSB");
                if (MSB != null)
                {
                    if (MSB.Equals("First", StringComparison.OrdinalIgnoreCase))
                    {
                        tmp.MSB = MSBEnum.First;
                    }
                }

				// Optional NoWriteOptimization
				var noWriteOptimization = ConfigSource.GetAttribute(mem,"NoWriteOptimization");
				// Only the exact text "True" turns this on; "true" or "1" is ignored, unlike
				// StringToBool.
				if (noWriteOptimization != null && noWriteOptimization == "True")
				{
					tmp.NoWriteOptimization = true;
				}
				
				var type = ConfigSource.GetAttribute(mem, "MemType");
				// Any MemType other than "Mem" becomes Keyval, and a missing MemType keeps the
				// default.
				if (type != null)
				{
					if (type == "Mem")
					{
						tmp.Type = EMemType.Mem; ;
					}
					else
					{
						tmp.Type = EMemType.Keyval; ;
					}
				}

				var Sec = ConfigSource.GetAttribute(mem, "MemSec");
				if (Sec != null)
				{
					tmp.Section = Convert.ToInt32(Sec, CultureInfo.InvariantCulture);
				}

				ret.Add(tmp);
			}
			return ret;
		}
		#endregion
		#region ctor(s)

		public MemMapXmlSource(XElement MemMapSource)
		{
			_MemMapDataSource = MemMapSource;
		}

		#endregion

		#region internal/private

		/// <summary>
		/// A null element gives null, which GetMemElementData turns into an empty list.
		/// </summary>
		private List<XElement> GetAllMemsInMemoryMap(XElement Xml)
		{
			if (Xml != null)
			{
				return new List<XElement>(Xml.Descendants("Mem"));
			}
			return null;
		}

		/// <summary>
		/// Only direct Mem children; a null element throws.
		/// </summary>
		private List<XElement> GetSettingMemsInMemoryMap(XElement Xml)
		{
			return Xml.Elements("Mem").ToList();
		}

		private IMemChecksum GetChecksum(XElement MemMapXml)
		{
			var ChecksumElement = MemMapXml.Element("Checksum");

			// A VerifierKey takes precedence over any checksum definition and gives NoChecksum.
			if (!string.IsNullOrEmpty(ConfigSource.GetAttribute(ChecksumElement, "VerifierKey")))
			{
				return new NoChecksum();
			}
			else if (ChecksumElement != null )
			{
				// First() throws InvalidOperationException when Checksum has no child element.
				var ChecksumValue = ChecksumElement.Elements().First();
				switch (ChecksumValue.Name.LocalName)
				{
					case "TgChecksum":
                        return new TgChecksum(GetChecksumWordLength(ChecksumValue), GetCheckSumDiff(ChecksumValue), GetChecksumLocation(ChecksumValue), GetDataLocation(ChecksumValue));
					case "GSC400Checksum":
						return new GSC400Checksum(GetChecksumLocation(ChecksumValue), GetDataLocation(ChecksumValue));
                    default:
						return new NoChecksum();
				}
			}
			return new NoChecksum();
		}

        private static int GetCheckSumDiff(XElement ChecksumElement)
        {
            var CheckSumDiff = ConfigSource.GetAttribute(ChecksumElement,"Diff");
            if (CheckSumDiff == null)
            {
                return 0; //For backwards compatibility.
            }
            return Convert.ToInt32(CheckSumDiff, CultureInfo.InvariantCulture);
        }


		/// <summary>
		/// A missing WordLength defaults to 1.
		/// </summary>
		private static int GetChecksumWordLength(XElement ChecksumElement)
		{
			var wValue = ConfigSource.GetAttribute(ChecksumElement, "WordLength");
			if (wValue == null)
			{
				return 1;
			}
			return Convert.ToInt32(wValue, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A Location element is required; without it Element returns null and the Elements call
		/// throws.
		/// </summary>
		private static List<sMem> GetChecksumLocation(XElement ChecksumElement)
		{
			return GetMemElementData(ChecksumElement.Element("Location").Elements("Mem").ToList());
		}

		/// <summary>
		/// Data is optional; without it the checksum gets a null data list.
		/// </summary>
		private static List<sMem> GetDataLocation(XElement ChecksumElement)
		{
			List<sMem> ret = null;
			var dataElement = ChecksumElement.Element("Data");
			if (dataElement != null)
			{
				ret = GetMemElementData(dataElement.Elements("Mem").ToList());
			}
			return ret;
		}
		#endregion
		#region Public

		#region ISettingMemMapSource methods

		public List<sMem> GetAllMems()
		{
			return GetMemElementData(GetAllMemsInMemoryMap(_MemMapDataSource));
		}
		public List<sMem> GetSettingMems()
		{
			return GetMemElementData(GetSettingMemsInMemoryMap(_MemMapDataSource));
		}

		/// <summary>
		/// Returns null when there is no Checksum element or it has no VerifierKey.
		/// </summary>
		public string GetChecksumVerificationKey()
		{
			string key = null;
			var element = _MemMapDataSource.Element("Checksum");
			if (element != null)
			{
				key = ConfigSource.GetAttribute(element, "VerifierKey");
			}
			return key;
		}

		public IMemChecksum GetChecksum()
		{
			return GetChecksum(_MemMapDataSource);
		}

		#endregion

		#endregion

	}
}
