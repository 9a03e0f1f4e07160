/*
 * Keeps one cached manager per device key, each built from that device's manifest XML. The static
 * XmlHandler parses the stream into a header (version, hardware IDs, memory map) and a set of
 * firmware-to-memory-map mappings. Create returns the cached instance or builds and caches a new
 * one, and PreLoadAll does this for every device key in the manifest. The lookup methods walk the
 * firmware maps to translate between firmware versions and memory-map versions. Allowed
 * conversions are parsed lazily on the first AllowedToConvertDevice call by reopening the device
 * stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using ZenteVel.Versioning;
using ZenteVel.Package.Manifest;

namespace ZenteVel.Package.Device
{
    public class DeviceMng
    {
        /// <summary>
        /// One parser is shared by all instances; the constructor, GetDeviceInfo(Stream) and
        /// InitConversions all use it, so it must be set before any Create.
        /// </summary>
        private static IDeviceMngXml _IDeviceMngXml;

        private string _Key;
        private FwVersion _Version;
        private string _MemoryMap;
        private List<HidHwId> _HwIds;
        private List<FwMap> _FirmwareMaps;
        private List<AllowedConvert> _AllowedConversions;
        /// <summary>
        /// Process-wide cache; Managers hands out this same list rather than a copy, so changes
        /// made through it affect later Create lookups.
        /// </summary>
        private static List<DeviceMng> _Cache = new List<DeviceMng>();

        /// <summary>
        /// Repeated calls with the same key return the same object. For example, Create("A") twice
        /// yields one instance and one cache entry, matched by ordinal string ==.
        /// </summary>
        public static DeviceMng Create(string Key)
        {
            DeviceMng Device = GetFromBuffer(Key);
            if (Device != null) 
                return Device;

            Device = new DeviceMng(Key);

            // A manager is cached even when its constructor found no device stream; such an entry
            // has only its key set.
            _Cache.Add(Device);

            return Device;
        }

        public static void PreLoadAll()
        {
            foreach (string Key in ConfigManifestMng.Get().GetAllDeviceKeys())
                Create(Key);
        }

        public static IDeviceMngXml XmlHandler
        {
            set
            {
                _IDeviceMngXml = value;
            }
        }

        public static List<DeviceMng> Managers
        {
            get { return _Cache; }
        }

        public static DeviceXmlInfo GetDeviceInfo(Stream XmlStr)
        {
            return _IDeviceMngXml.GetHeader(XmlStr);
        }

        /// <summary>
        /// Returns null when no cached manager has this key, which makes Create build one.
        /// </summary>
        private static DeviceMng GetFromBuffer(string Key)
        {
            return _Cache.Find(delegate(DeviceMng x)
            {
                return ((x._Key == Key)? true: false);
            });
        }

        /// <summary>
        /// Private, so instances come only from Create and always end up in the cache.
        /// </summary>
        private DeviceMng(string Key)
        {
            _Key = Key;

            using (Stream Xmlstrm = ConfigManifestMng.Get().GetDeviceIo(Key))
            {
                // With no stream, version, hardware IDs, memory map and firmware maps all stay
                // null.
                if (Xmlstrm == null) return;

                DeviceXmlInfo DevInfo = _IDeviceMngXml.GetHeader(Xmlstrm);

                _Version = DevInfo.Version;
                _HwIds = DevInfo.HardwareIds;
                _MemoryMap = DevInfo.MemoryMap;

                // GetHeader has already read from the stream, so it is rewound to let the mapping
                // parse start at the beginning of the same XML.
                Xmlstrm.Position = 0;
                _FirmwareMaps = _IDeviceMngXml.GetFirmwareMappings(Xmlstrm);
            }
        }

        public string Key
        {
            get { return _Key; }
        }

        /// <summary>
        /// Wraps the stored list instead of copying it.
        /// </summary>
        public ReadOnlyCollection<FwMap> FirmwareMapping
        {
            get
            {
                return _FirmwareMaps.AsReadOnly();
            }
        }

        public string MemoryMap
        {
            get { return _MemoryMap; }
        }

        /// <summary>
        /// Builds a new object on each call, and the hardware IDs are appended into its own list,
        /// so caller edits don't reach _HwIds. MemoryMapVersion is left unset.
        /// </summary>
        public DeviceXmlInfo GetDeviceInfo()
        {
            DeviceXmlInfo Device = new DeviceXmlInfo();

            Device.Key = _Key;
            Device.Version = _Version;
            Device.AddRange(_HwIds);
            Device.MemoryMap = _MemoryMap;

            return Device;
        }

        /// <summary>
        /// Returns null for a null version or when no map contains it. Otherwise the first matching
        /// map supplies MemoryMapVersion.
        /// </summary>
        public DeviceXmlInfo GetDeviceInfo(FwVersion Version)
        {
            if (Version == null) return null;

            DeviceXmlInfo DeviceInfo = GetDeviceInfo();
            foreach (FwMap FwMap in _FirmwareMaps)
            {
                if (FwMap.ContainsFw(Version))
                {
                    DeviceInfo.MemoryMapVersion = FwMap.MemoryMapVersion;
                    return DeviceInfo;
                }
            }

            return null;
        }

        /// <summary>
        /// The same first-match search as GetDeviceInfo(FwVersion), but it returns only the
        /// memory-map version, or null when no map matches.
        /// </summary>
        public FwVersion GetMemoryMapVersion(FwVersion FirmwareVersion)
        {
            foreach (FwMap FwMap in _FirmwareMaps)
            {
                if (FwMap.ContainsFw(FirmwareVersion))
                    return FwMap.MemoryMapVersion;
            }
            return null;
        }

        /// <summary>
        /// Matches with IsEqual and returns the first matching map's own list, not a copy.
        /// </summary>
        public List<FwVersion> GetFirmwareVersions(FwVersion MemoryMapVersion)
        {
            foreach (FwMap FwMap in _FirmwareMaps)
            {
                if (FwMap.MemoryMapVersion.IsEqual(MemoryMapVersion))
                    return FwMap.FirmwareVersions;
            }
            return null;
        }


        /// <summary>
        /// Concatenates the results for each version in input order, keeping duplicates. When
        /// nothing matches it returns null, unlike GetAllFirmwareVersions, which returns an empty
        /// list.
        /// </summary>
        public List<FwVersion> GetFirmwareVersions(List<FwVersion> MemoryMapVersions)
        {
            if (MemoryMapVersions == null) throw new ArgumentNullException("MemoryMapVersions");

            List<FwVersion> FirmwareVers = new List<FwVersion>();
            List<FwVersion> Vers;

            foreach (FwVersion MemoryMapVersion in MemoryMapVersions)
            {
                Vers = GetFirmwareVersions(MemoryMapVersion);
                if (Vers != null)
                    FirmwareVers.AddRange(Vers);
            }

            return (FirmwareVers.Count == 0)? null: FirmwareVers;
        }

        public List<FwVersion> GetAllFirmwareVersions()
        {
            List<FwVersion> FirmwareVers = new List<FwVersion>();

            foreach (FwMap FwMap in _FirmwareMaps)
            {
                FirmwareVers.AddRange(FwMap.FirmwareVersions);
            }

            return FirmwareVers;
        }

        /// <summary>
        /// Loads the allowed list on first use; with no entries every key is refused.
        /// </summary>
        public bool AllowedToConvertDevice(string DeviceKey)
        {
            InitConversions();

            foreach (AllowedConvert Conv in _AllowedConversions)
            {
                if (Conv.CanConvert(DeviceKey))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the device stream at most once, because the null result is replaced with an empty
        /// list so later calls skip the reload.
        /// </summary>
        private void InitConversions()
        {
            if (_AllowedConversions == null)
            {
                using (Stream XmlStr = ConfigManifestMng.Get().GetDeviceIo(this.Key))                
                {
                    _AllowedConversions = _IDeviceMngXml.GetAllowedConversions(XmlStr);
                }

                if (_AllowedConversions == null)
                    _AllowedConversions = new List<AllowedConvert>();
            }
        }
    }
}
