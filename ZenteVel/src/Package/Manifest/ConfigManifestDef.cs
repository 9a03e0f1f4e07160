/*
 * Describes one configuration file stored in a package, copying its location from a package
 * component entry and its key, version, rank, supported devices and memory map data from the
 * parsed configuration info. The manager filters these by device key and memory map version and
 * orders them by Rank, and Convert turns one back into configuration info.
 */
using System;
using System.Collections.Generic;

using ZenteVel.ConfigMng;
using ZenteVel.FileAccess.Package;
using ZenteVel.Memory;
using ZenteVel.Versioning;

namespace ZenteVel.Package.Manifest
{
    public class ConfigManifestDef : ManifestBase
    {
        public ConfigManifestDef()
            : base()
        {
        }

        public ConfigManifestDef(PackageComponentLocation MufInfo, ConfigXmlInfo ConfigInfo, string BasePath)
            : this()
        {
            // Unlike the conversion, culture and device definitions, PackageUrl here joins the
            // base path with the component URL rather than using the base path alone.
            FileName = MufInfo.FileName;
            FileUrl = MufInfo.Url;
            PackageUrl = BasePath + MufInfo.Url;

            Key = ConfigInfo.Key;
            Version = ConfigInfo.Version;
            Rank = ConfigInfo.Rank;
            // The device list is shared with the source info, not copied, so later changes to
            // either list show in both.
            Devices = ConfigInfo.DeviceKeys;
            MemoryMapKey = ConfigInfo.MemoryMap;
            MemoryMapVersions = ConfigInfo.MemMapVersions;

            ConfigNameCultureKey = ConfigInfo.ConfigNameCultureKey;
            ConfigVersionCultureKey = ConfigInfo.ConfigVersionCultureKey;
            MemMapVersionCultureKeys = ConfigInfo.MemMapVersionCultureKeys;
        }

        public List<FwVersion> MemoryMapVersions { get; set; }

        public string Key { get; set; }

        public int Rank { get; set; }

        /// <summary>
        /// A null list here makes both DeviceSupported overloads throw when they iterate it, so
        /// callers should set it before matching.
        /// </summary>
        private List<string> _Devices;
        public List<string> Devices
        {
            get => _Devices;
            set => _Devices = value;
        }

        public string ConfigNameCultureKey { get; set; }

        public string ConfigVersionCultureKey { get; set; }

        public List<string> MemMapVersionCultureKeys { get; set; }

        /// <summary>
        /// Matches the key exactly and case-sensitively against each supported device key; an empty
        /// device list always gives false.
        /// </summary>
        public bool DeviceSupported(string Key)
        {
            foreach (string devKey in Devices)
            {
                if (devKey.Equals(Key, StringComparison.Ordinal) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when any key in the given list equals any supported device key, so the two lists
        /// only need one entry in common; for example, devices {"A","B"} and keys {"C","B"} give
        /// true.
        /// </summary>
        public bool DeviceSupported(List<string> Keys)
        {
            foreach (string devKey in Devices)
            {
                if (Keys.Exists(x =>
                {
                    if(x == devKey)
                    {
                        return true;
                    }

                    return false;
                }) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A null version list means every memory map version is accepted, while an empty list
        /// accepts none; otherwise one entry must report IsEqual to the given version.
        /// </summary>
        public bool MemMapVersionSupported(FwVersion MemMapVersion)
        {
            if (MemoryMapVersions == null)
            {
                return true;
            }

            foreach (FwVersion mapVer in MemoryMapVersions)
            {
                if (mapVer.IsEqual(MemMapVersion) == true)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only key, version, rank, devices and memory map fields are copied back; the culture keys
        /// and file location fields are left out of the result.
        /// </summary>
        public ConfigXmlInfo Convert()
        {
            return new ConfigXmlInfo()
            {
                Key = this.Key,
                Version = this.Version,
                Rank = this.Rank,
                DeviceKeys = this.Devices,
                MemoryMap = this.MemoryMapKey,
                MemMapVersions = this.MemoryMapVersions
            };
        }
    }
}
