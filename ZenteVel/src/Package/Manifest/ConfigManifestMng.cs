/*
 * Holds the manifest definitions of all loaded packages and hands out the files they point to.
 * Definitions are added per kind; configs, conversions and devices are keyed by Key, and cultures
 * by memory map key plus type, with a newer version replacing an older one. The Get*Io methods
 * open the package through the file factory, read the entry through the zip factory into a memory
 * stream and rewind it. A single instance can be published through Set, but Get hands it out only
 * after InitFinished has been called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.IO;

using ZenteVel.FileAccess;
using ZenteVel.Versioning;
using ZenteVel.FileAccess.Package;

namespace ZenteVel.Package.Manifest
{
    public class ConfigManifestMng
    {
        private static ConfigManifestMng _Singleton;
        /// <summary>
        /// Stores the instance without checking it, so a manager can be published before it is
        /// fully loaded; Get hides it until InitFinished runs.
        /// </summary>
        public static void Set(ConfigManifestMng mng)
        {
            _Singleton = mng;
        }

        /// <summary>
        /// Returns null both when no instance was set and when the set instance has not yet been
        /// marked initialized.
        /// </summary>
        public static ConfigManifestMng Get()
        {
            if (_Singleton != null && _Singleton._IsInit == true)
            {
                return _Singleton;
            }

            return null;
        }

        public ConfigManifestMng()
        {
        }

        /// <summary>
        /// Both factories must be set, here or through the write-only properties, before
        /// Add(FwManifestDef) or any Get*Io method is called, because those use them directly.
        /// </summary>
        public ConfigManifestMng(IFileIoFactory File, IZipFactory Zip)
            :this()
        {
            _File = File;
            _Zip = Zip;
        }

        private bool _IsInit;

        IFileIoFactory _File;
        public IFileIoFactory FileAccess
        {
            set => _File = value;
        }

        IZipFactory _Zip;
        public IZipFactory ZipAccess
        {
            set => _Zip = value;
        }

        private List<string> _Packages = new List<string>();
        public List<string> Packages
        {
            get => _Packages;
        }

        private readonly List<ConfigManifestDef> _Configs = new List<ConfigManifestDef>();
        public List<ConfigManifestDef> Configs
        {
            get => _Configs;
        }

        private readonly List<CultureManifestDef> _Cultures = new List<CultureManifestDef>();
        public List<CultureManifestDef> Cultures
        {
            get => _Cultures;
        }

        private readonly List<DeviceManifestDef> _Devices = new List<DeviceManifestDef>();
        public List<DeviceManifestDef> Devices
        {
            get => _Devices;
        }

        private readonly List<ConversionManifestDef> _Conversions = new List<ConversionManifestDef>();
        public List<ConversionManifestDef> Conversions
        {
            get => _Conversions;
        }

        private readonly FwManifestMng _FirmwareManager = new FwManifestMng();
        public FwManifestMng FirmwareManager
        {
            get => _FirmwareManager;
        }

        public void InitFinished()
        {
            this._IsInit = true;
        }

        public void Add(FwManifestDef Def)
        {
            // Each firmware definition gets its own read-only accessor bound to its package URL
            // and entry path, so its firmware file can be read later without going back through
            // this manager.
            ZipEntryReadOnlyAccess ioAccess = new ZipEntryReadOnlyAccess(_File.Create(Def.PackageUrl), _Zip.Create(), Def.FilePathInPackage);
            Def.AddFileAccess(ioAccess);

            this._FirmwareManager.Add(Def);
        }

        public void AddRange(List<FwManifestDef> Defs)
        {
            foreach(FwManifestDef def in Defs)
            {
                this.Add(def);
            }
        }

        /// <summary>
        /// Recreates the list only if it is null, and adds paths without checking for duplicates.
        /// </summary>
        public void AddPackagePath(string PackagePath)
        {
            if (this._Packages == null)
            {
                this._Packages = new List<string>(1);
            }

            this._Packages.Add(PackagePath);
        }

        /// <summary>
        /// A definition whose key already exists replaces the stored one only if its version is
        /// strictly greater; an equal or lower version is dropped silently. The replacement is
        /// appended, so it moves to the end of the list.
        /// </summary>
        public void Add(ConfigManifestDef DefToAdd)
        {
            var existing = this.GetConfig(DefToAdd.Key);
            if (existing == null)
            {
                this._Configs.Add(DefToAdd);
            }
            else
            {
                if (DefToAdd.Version.IsGreaterThan(existing.Version) == true)
                {
                    this._Configs.Remove(existing);
                    this._Configs.Add(DefToAdd);
                }
            }
        }

        public void Add(CultureManifestDef DefToAdd)
        {
            // Cultures are unique per memory map key and type pair, so the same type for two
            // memory maps is kept twice.
            var existing = this.GetCulture(DefToAdd.MemoryMapKey, DefToAdd.Type);
            if (existing == null)
            {
                this._Cultures.Add(DefToAdd);
            }
            else
            {
                if (DefToAdd.Version.IsGreaterThan(existing.Version) == true)
                {
                    this._Cultures.Remove(existing);
                    this._Cultures.Add(DefToAdd);
                }
            }
        }

        public void Add(DeviceManifestDef DefToAdd)
        {
            var existing = this.GetDevice(DefToAdd.Key);
            if (existing == null)
            {
                this._Devices.Add(DefToAdd);
            }
            else
            {
                if (DefToAdd.Version.IsGreaterThan(existing.Version) == true)
                {
                    this._Devices.Remove(existing);
                    this._Devices.Add(DefToAdd);
                }
            }
        }

        public void Add(ConversionManifestDef DefToAdd)
        {
            var existing = this.GetConversion(DefToAdd.Key);
            if (existing == null)
            {
                this._Conversions.Add(DefToAdd);
            }
            else
            {
                if (DefToAdd.Version.IsGreaterThan(existing.Version) == true)
                {
                    this._Conversions.Remove(existing);
                    this._Conversions.Add(DefToAdd);
                }
            }
        }

        /// <summary>
        /// Returns the first definition whose key matches exactly, or null when none does.
        /// </summary>
        public ConfigManifestDef GetConfig(string Key)
        {
            return this._Configs.Find(x =>
            {
                if (x.Key == Key)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// The package stream is disposed when the using block ends, so the entry must already be
        /// copied into the returned memory stream; rewinding it lets callers read from the start.
        /// </summary>
        public Stream GetConfigIo(string Key)
        {
            var found = this.GetConfig(Key);
            if (found == null)
            {
                return null;
            }

            MemoryStream mStream;
            using (var stream_zip = _File.Create().OpenSync(found.PackageUrl))
            {
                var zip = _Zip.Create();
                zip.Open(stream_zip);
                mStream = zip[found.FilePathInPackage];
            }

            mStream.Position = 0;
            return mStream;
        }

        /// <summary>
        /// Keeps the configs that support both the device key and the memory map version, then
        /// orders them by Rank from highest to lowest; ranks 1, 5 and 3 come back as 5, 3, 1. An
        /// empty result gives null rather than an empty list.
        /// </summary>
        public List<ConfigManifestDef> GetConfigs(string Key, FwVersion MemoryMapVersion)
        {
            if (Key == null)
            {
                throw new ArgumentNullException(nameof(Key));
            }

            if (MemoryMapVersion == null)
            {
                throw new ArgumentNullException(nameof(MemoryMapVersion));
            }

            var returnList = _Configs.FindAll(x =>
            {
                if (x.DeviceSupported(Key) == true &&
                    x.MemMapVersionSupported(MemoryMapVersion) == true)
                {
                    return true;
                }

                return false;
            });

            // sort descending
            returnList = returnList.OrderByDescending(x => x.Rank).ToList();

            if (returnList.Count == 0)
            {
                return null;
            }

            return returnList;
        }

        /// <summary>
        /// Both the memory map key and the culture type must match exactly; the first match is
        /// returned, or null.
        /// </summary>
        public CultureManifestDef GetCulture(string MemoryMapKey, string Type)
        {
            return this._Cultures.Find(x =>
            {
                if (x.MemoryMapKey == MemoryMapKey && x.Type == Type)
                {
                    return true;
                }

                return false;
            });
        }

        public Stream GetCultureIo(string MemMapKey, string CultureType)
        {
            var found = this.GetCulture(MemMapKey, CultureType);
            if (found == null)
            {
                return null;
            }

            MemoryStream mStream;
            using (var stream_zip = _File.Create().OpenSync(found.PackageUrl))
            {
                var zip = _Zip.Create();
                zip.Open(stream_zip);
                mStream = zip[found.FilePathInPackage];
            }

            mStream.Position = 0;
            return mStream;
        }

        /// <summary>
        /// Collects each distinct culture type once, compared case-sensitively, in the order first
        /// seen; gives null instead of an empty list when no cultures are loaded.
        /// </summary>
        public List<string> GetCultureTypes()
        {
            var returnList = new List<string>(1);
            foreach (CultureManifestDef cultureDef in _Cultures)
            {
                if (returnList.Exists( x => x.Equals(cultureDef.Type, StringComparison.Ordinal) ) == false )
                {
                    returnList.Add(cultureDef.Type);
                }
            }

            if (returnList.Count == 0)
            {
                return null;
            }

            return returnList;
        }

        public DeviceManifestDef GetDevice(string Key)
        {
            return this._Devices.Find(x =>
            {
                if (x.Key == Key)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Finds the first device whose hardware ID list holds the exact vendor and product ID
        /// pair.
        /// </summary>
        public DeviceManifestDef GetDevice(int Vid, int Pid)
        {
            return this._Devices.Find(x =>
            {
                if (x.HwIds.Exists( y => y.Equals(Vid, Pid) ) == true)
                {
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Unlike the other Get*Io methods, this logs a missing key before returning null, and
        /// throws when the package has no entry at the device's file path.
        /// </summary>
        public Stream GetDeviceIo(string Key)
        {
            var found = this.GetDevice(Key);
            if (found == null)
            {
                ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Error, 0, "Device key {0} could not be found.", Key);

                return null;
            }

            MemoryStream mStream;
            using ( var stream_zip = _File.Create().OpenSync(found.PackageUrl) )
            {
                if (stream_zip == null)
                {
                    ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Error, 0, "Zip is null or does not exist at path: {0}.", found.PackageUrl);
                }

                var zip = _Zip.Create();
                zip.Open(stream_zip);
                mStream = zip[found.FilePathInPackage];
            }

            if (mStream == null)
            {
                ZenteVel.Logging.Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Error, 0, "Filestream is null when opening file for device key {0}. Package URL: {1}. PackagePath: {2}", Key, found.PackageUrl, found.FilePathInPackage);

                throw new InvalidOperationException("The Device XML file could not be opened for the device key: " + Key + ".");
            }

            mStream.Position = 0;
            return mStream;
        }

        /// <summary>
        /// Returns the stored list itself, so changes by the caller bypass the version checks in
        /// Add.
        /// </summary>
        public List<DeviceManifestDef> GetAllDevices()
        {
            return this._Devices;
        }

        /// <summary>
        /// Keys are returned in list order, which follows the order of adding and replacing.
        /// </summary>
        public List<string> GetAllDeviceKeys()
        {
            var keyList = new List<string>(this._Devices.Count);
            foreach (var dev in this._Devices)
            {
                keyList.Add(dev.Key);
            }

            return keyList;
        }

        public ConversionManifestDef GetConversion(string Key)
        {
            return this._Conversions.Find(x =>
            {
                if (x.Key == Key)
                {
                    return true;
                }

                return false;
            });
        }

        public Stream GetConversionIo(string Key)
        {
            var found = this.GetConversion(Key);
            if (found == null)
            {
                return null;
            }

            MemoryStream mStream;
            using (var stream_zip = _File.Create().OpenSync(found.PackageUrl))
            {
                var zip = _Zip.Create();
                zip.Open(stream_zip);
                mStream = zip[found.FilePathInPackage];
            }

            mStream.Position = 0;
            return mStream;
        }
    }
}
