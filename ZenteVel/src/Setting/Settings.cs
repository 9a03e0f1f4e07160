/*
 * Holds parsed settings as a map from each setting's Key to its attribute map, and converts
 * between that form and a Settings.xml entry inside a zip. SettingsFactory reads the zip through a
 * static IZip. It reads the root attributes into a SettingsXmlInfo and each Setting element into a
 * dictionary, and it serializes the same shape back. Lookups through Settings and SetInfo return
 * null or an empty SetInfo for missing keys instead of throwing. SettingsTaskHelper maps file IO
 * errors to task error codes, and SettingsXmlInfo extends the config header with an advanced-mode
 * flag.
 */
using ZenteVel.Logging;
using ZenteVel.Utility;
using ZenteVel.Versioning;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using ZenteVel.ConfigMng;
using ZenteVel.FileAccess;
using ZenteVel.Tasks;

namespace ZenteVel.Setting
{
	/// <summary>
	/// Wraps one setting's attribute map; default(SetInfo) has a null map, so every key reads as
	/// null and IsEmpty is true.
	/// </summary>
	public struct SetInfo
	{
		private readonly Dictionary<string, string> _D;

		public SetInfo(Dictionary<string, string> D)
		{
			_D = D;
		}

		public string this[string Key]
		{
			get
			{
				if (_D == null) return null;
				if (_D.TryGetValue(Key, out string Value))
					return Value;
				return null;
			}
		}

		/// <summary>
		/// Exposes the wrapped map itself, which is the same object stored in the owning Settings,
		/// so edits made through it change that Settings.
		/// </summary>
		public Dictionary<string, string> Dict { get { return _D; } }

		/// <summary>
		/// True only for a default SetInfo; a wrapped map with zero entries still counts as not
		/// empty.
		/// </summary>
		public bool IsEmpty
		{
			get
			{
				if (_D == null) return true;
				return false;
			}
		}
	}

	public class Settings : ISettingsPopulate
	{
		//================================================================================
		private const string FILE_EXTENSION = "settings";

		public static string GetExtension()
		{
			return FILE_EXTENSION;
		}

		//================================================================================
		private SettingsXmlInfo _SettingsInfo = null;
		private Dictionary<string, Dictionary<string, string>> _Settings = null;

		//================================================================================
		//================================================================================
		//================================================================================
		public Settings()
		{
			_Settings = new Dictionary<string, Dictionary<string, string>>();
		}

		public Settings(Dictionary<string, Dictionary<string, string>> KeyValues, SettingsXmlInfo SettingInfo)
		{
			_Settings = KeyValues;
			_SettingsInfo = SettingInfo;
		}

		//================================================================================
		public SetInfo this[string Key]
		{
			get
			{
				// A missing key yields a default SetInfo rather than an exception, so callers test
				// IsEmpty.
				if (_Settings.TryGetValue(Key, out Dictionary<string, string> Value))
					return new SetInfo(Value);
				return new SetInfo();
			}
		}

		//================================================================================
		public Dictionary<string, Dictionary<string, string>> Data
		{
			get { return _Settings; }
		}

		//================================================================================
		public ConfigXmlInfo GetConfigInfo
		{
			// Both this property and GetInfo return the same SettingsXmlInfo, one typed as its
			// base class and one as itself.
			get { return _SettingsInfo; }
		}

		public SettingsXmlInfo GetInfo
		{
			get { return _SettingsInfo; }
		}
		//================================================================================
		public void Add(SettingsXmlInfo Info)
		{
			_SettingsInfo = Info;
		}

		//================================================================================
		public void AddSetting(string Key, Dictionary<string, string> Data)
		{
			if (Key == null) throw new ArgumentNullException(nameof(Key));
			if (Data == null) throw new ArgumentNullException(nameof(Data));
			// A key that is already present is ignored without error, so the first map added for a
			// key wins.
			if (_Settings.ContainsKey(Key)) return;

			_Settings.Add(Key, Data);
		}
	}

	public class SettingsFactory
	{
		/// <summary>
		/// These values match the integers ExtractXmlFromZip returns: -1 for success, 0 for not a
		/// zip, 1 for missing XML.
		/// </summary>
		public enum CreateSetingsFromZipStreamError
		{
			Success = -1,
			ZipCorrupt = 0,
			SettingsMissing = 1,
			ProcessingError = 2
		}

		//================================================================================
		private const string FILE_NAME = "Settings.xml";

		//================================================================================
		private static IZip _IZip = null;

		//================================================================================
		public static void SetZipObject(IZip Zipper)
		{
			// Must be called before any zip method here, since each of them dereferences _IZip.
			_IZip = Zipper;
		}

		//================================================================================
		public static int ExtractXmlFromZip(Stream ZipStream, out MemoryStream SettingsXmlStream)
		{
			if (ZipStream == null) throw new ArgumentNullException(nameof(ZipStream));

			ZipStream.Position = 0;
			SettingsXmlStream = null;

			if (!_IZip.IsZip(ZipStream))
			{
				return 0;
			}
			// Rewinds again because IsZip may leave the stream away from its start, and the unzip
			// must read from the beginning.
			ZipStream.Position = 0;

			SettingsXmlStream = _IZip.UnZipSingleFile(FILE_NAME, ZipStream);

			// An entry that unzips to zero bytes counts as missing, just like an absent one.
			if ((SettingsXmlStream == null) || (SettingsXmlStream.Length == 0))
			{
				return 1;
			}
			return -1;
		}

		//================================================================================
		public static MemoryStream SerializeSettingsToXmlStream(Settings SettingsToSerialize)
		{
			if (SettingsToSerialize == null) throw new ArgumentNullException(nameof(SettingsToSerialize));

			MemoryStream MsOut = new MemoryStream();

			using (XmlWriter Wr = XmlWriter.Create(MsOut))
			{
				Wr.WriteStartElement("Settings");
				// The root attribute names match the ones CreateSettingsFromXmlStream reads;
				// versions and device keys are joined with commas, and that parser splits them
				// apart again.
				Wr.WriteAttributeString("ConfigKey", SettingsToSerialize.GetInfo.Key);
				Wr.WriteAttributeString("ConfigVersion", SettingsToSerialize.GetInfo.Version.ToString());
				Wr.WriteAttributeString("MemMapKey", SettingsToSerialize.GetInfo.MemoryMap);
				Wr.WriteAttributeString("MemMapVersion", string.Join(",", SettingsToSerialize.GetInfo.MemMapVersions));
				Wr.WriteAttributeString("Rank", SettingsToSerialize.GetInfo.Rank.ToString(CultureInfo.InvariantCulture));
				Wr.WriteAttributeString("DeviceKeys", string.Join(",", SettingsToSerialize.GetInfo.DeviceKeys));
				// Written as lowercase true or false; Convert.ToBoolean reads either case back.
				Wr.WriteAttributeString("AdvancedModeActive", SettingsToSerialize.GetInfo.AdvancedMode.ToString(CultureInfo.InvariantCulture).ToLowerInvariant());

				// Only the inner maps are written, not the outer keys, so a setting round-trips
				// only if its map contains a Key attribute; entries with a null map are skipped.
				foreach (var Kv in SettingsToSerialize.Data)
				{
					if (Kv.Value != null)
					{
						Wr.WriteStartElement("Setting");
						foreach (var S in Kv.Value)
						{
							Wr.WriteAttributeString(S.Key, S.Value);
						}
						Wr.WriteEndElement();
					}
				}

				Wr.WriteEndElement();

				Wr.Flush();
			}

			// Under default XmlWriter settings, disposing the writer leaves MsOut open, so it is
			// rewound here for the caller to read from the start.
			MsOut.Seek(0, SeekOrigin.Begin);
			return MsOut;
		}

		//================================================================================
		// Instance
		private Settings _Settings = null;
		public Settings Settings { get { return _Settings; } }

		/// <summary>
		/// Returns true on failure, which is a duplicate setting Key, a Setting without a Key or a
		/// repeated attribute name. On failure Settings stays null.
		/// </summary>
		public bool CreateSettingsFromXmlStream(Stream XmlStream)
		{
			if (XmlStream == null) throw new ArgumentNullException(nameof(XmlStream));

			// Clearing first means a failed parse leaves no settings behind from an earlier call.
			_Settings = null;
			var Settings = new Dictionary<string, Dictionary<string, string>>();
			SettingsXmlInfo Info = new SettingsXmlInfo();

			XmlStream.Position = 0;

			try
			{
				using (XmlReader Rd =XmlReader.Create(XmlStream))
				{
					// Moves to the root element so its attributes can be read; attribute names not
					// handled below are ignored.
					Rd.MoveToContent();

					while (Rd.MoveToNextAttribute())
					{
						switch (Rd.Name)
						{
							case "ConfigKey":
								Info.Key = Rd.Value;
								break;

							case "ConfigVersion":
								Info.Version = new FwVersion(Rd.Value);
								break;

	                        case "MemMapKey":
	                            Info.MemoryMap = Rd.Value;
	                            break;

	                        case "MemMapVersion":
								Info.MemMapVersions = FwVersion.Create(new List<string>(Rd.Value.Split(',')));
								break;

							case "Rank":
								// Only XmlException is caught below, so a Rank or
								// AdvancedModeActive value that fails to convert throws a
								// FormatException out to the caller.
								Info.Rank = Convert.ToInt32(Rd.Value, CultureInfo.InvariantCulture);
								break;

							case "DeviceKeys":
								Info.DeviceKeys = new List<string>(Rd.Value.Split(',')); 
								break;

							case "AdvancedModeActive":
								Info.AdvancedMode = Convert.ToBoolean(Rd.Value, CultureInfo.InvariantCulture);
								break;
						}
					}

					// Returns from the last root attribute to the root element before its child
					// Setting elements are walked.
					Rd.MoveToElement();

					foreach (XmlReader Rd1 in XmlUtil.ElementsNamed(Rd, "Setting"))
					{
						Dictionary<string, string> S = new Dictionary<string, string>();
						// Attributes are read through Rd, which is assumed to be positioned on the
						// current Setting element. XmlReader itself refuses a repeated attribute name.
						while (Rd.MoveToNextAttribute())
						{
							S.Add(Rd.Name, Rd.Value);
						}
						if (!S.ContainsKey("Key"))
						{
							Log.Logger.LogEvent(LogEventType.Information, 0, "Settings>CreateDictionary. Setting without key, attributes: {0}.", S.Count);
							// Parsing stops at the first bad Setting, and the later ones are not
							// read.
							return true;
						}
						try
						{
							// A Setting without a Key attribute is reported as a failure above.
							Settings.Add(S["Key"], S);
						}
						catch (ArgumentException)
						{
							// Example: with two Setting elements that both have Key="A", the
							// second Add throws, so parsing fails here.
							Log.Logger.LogEvent(LogEventType.Information, 0, "Settings>CreateDictionary. Duplicate key: {0}.", S["Key"]);
							return true;
						}
					}
				}
			}
			catch (XmlException Ex)
			{
				// A repeated attribute name makes the XML malformed, so the reader throws.
				Log.Logger.LogEvent(LogEventType.Information, 0, "Settings>CreateDictionary. Invalid XML: {0}.", Ex.Message);
				return true;
			}

			// Reached only when every Setting had a unique Key; this is the only place the result
			// is stored.
			_Settings = new Settings(Settings, Info);

			return false;
		}

		//================================================================================
		public CreateSetingsFromZipStreamError CreateSettingsFromZipStream(Stream ZipStr)
		{
			if (ZipStr == null) throw new ArgumentNullException(nameof(ZipStr));

			ZipStr.Position = 0;

			if (!_IZip.IsZip(ZipStr))
			{
				return CreateSetingsFromZipStreamError.ZipCorrupt;
			}

			ZipStr.Position = 0;
			var XmlStream = _IZip.UnZipSingleFile(FILE_NAME, ZipStr);

			// Unlike ExtractXmlFromZip, this method does not report an empty unzipped stream as
			// missing; the stream goes to the parser, and any parse failure comes back as
			// ProcessingError.
			if (XmlStream == null)
			{
				return CreateSetingsFromZipStreamError.SettingsMissing;
			}

			// CreateSettingsFromXmlStream returns true on failure, so true here means the XML
			// could not be turned into settings.
			if (CreateSettingsFromXmlStream(XmlStream))
			{
				return CreateSetingsFromZipStreamError.ProcessingError;
			}

			return CreateSetingsFromZipStreamError.Success;
		}
	}

	public static class SettingsTaskHelper
	{
		/// <summary>
		/// Converts the file IO error to a common task error code.
		/// </summary>
		/// <param name="ErrorToConvert">The file IO error.</param>
		public static int ConvertFileIoError(FileIoErrorEnum ErrorToConvert)
		{
			switch (ErrorToConvert)
			{
				case FileIoErrorEnum.NoError:
					return TaskError.NO_ERROR;

				case FileIoErrorEnum.DirectoryInvalid:
					return TaskError.FILEIO_INVALID_DIR;
				case FileIoErrorEnum.FileNotFound:
					return TaskError.FILEIO_FILE_NOT_FOUND;

				case FileIoErrorEnum.NotAuthorized:
					return TaskError.FILEIO_NOT_AUTHORIZED;

				// The three path problems collapse into one code, and any value not listed becomes
				// GENERAL_UNKNOWN.
				case FileIoErrorEnum.PathNull:
				case FileIoErrorEnum.PathInvalidString:
				case FileIoErrorEnum.PathTooLong:
					return TaskError.FILEIO_INVALID_PATH;

				case FileIoErrorEnum.FileOpenInAnotherProcess:
					return TaskError.FILE_IN_USE_BY_ANOTHER_PROCESS;

				default:
					return TaskError.GENERAL_UNKNOWN;
			}
		}
	}

	public class SettingsXmlInfo : ConfigXmlInfo
	{
		public SettingsXmlInfo()
		{

		}

		/// <summary>
		/// Copies the header fields from an existing config description and adds the advanced-mode
		/// flag that this subclass introduces.
		/// </summary>
		public SettingsXmlInfo(ConfigXmlInfo ConfigInfo, bool AdvancedModeActive)
		{
			_Key = ConfigInfo.Key;
			_Version = ConfigInfo.Version;
			_MemMapKey = ConfigInfo.MemoryMap;
			_MemMapVersions = ConfigInfo.MemMapVersions;
			_Rank = ConfigInfo.Rank;
			_DeviceKeys = ConfigInfo.DeviceKeys;
			_AdvancedModeActive = AdvancedModeActive;
		}

		private bool _AdvancedModeActive;
		public bool AdvancedMode
		{
			get { return _AdvancedModeActive; }
			set { _AdvancedModeActive = value; }
		}
	}
}
