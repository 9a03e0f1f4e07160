/*
 * Holds the firmware versions a device reports, at most one per firmware type, and compares them
 * against the version a firmware install rule names. Compare returns whether the rule matches and
 * whether the check should be flagged as an error, and the firmware definitions use this result to
 * decide whether a package firmware applies.
 */
using ZenteVel.Versioning;

namespace ZenteVel.Package.Manifest
{
    public class DeviceFwSpecs
    {
        public DeviceFwSpecs(string DeviceKey, FwType Firmware, FwVersion Version)
        {
            if (Version == null)
            {
                throw new System.ArgumentNullException(nameof(Version));
            }

            if (DeviceKey == null)
            {
                throw new System.ArgumentNullException(nameof(DeviceKey));
            }

            _DeviceKey = DeviceKey;
            Add(Firmware, Version);
        }

        /// <summary>
        /// The first version stored for a type is kept; adding the same type again leaves the
        /// stored version unchanged and returns false.
        /// </summary>
        public bool Add(FwType Type, FwVersion Version)
        {
            if (Version == null)
            {
                throw new System.ArgumentNullException(nameof(Version));
            }

            bool wasAdded = false;
            if (!this._FwOnDevice.ContainsKey(Type))
            {
                this._FwOnDevice.Add(Type, Version);
                wasAdded = true;
            }

            return wasAdded;
        }

        private readonly string _DeviceKey;
        public string DeviceKey => _DeviceKey;

        private readonly System.Collections.Generic.Dictionary<FwType, FwVersion> _FwOnDevice = new System.Collections.Generic.Dictionary<FwType, FwVersion>(1);
        /// <summary>
        /// Gives null for a firmware type the device did not report, which Compare treats as an
        /// error.
        /// </summary>
        public FwVersion GetVersion(FwType Type)
        {
            this._FwOnDevice.TryGetValue(Type, out FwVersion returnVersion);
            return returnVersion;
        }
    }

    public class FwInstallCompare : IFwInstallCompare
    {
        public FwInstallCompare(string DeviceKey, FwType FirmwareType, FwVersion Version)
        {
            if (DeviceKey == null)
            {
                throw new System.ArgumentNullException(nameof(DeviceKey));
            }

            if (Version == null)
            {
                throw new System.ArgumentNullException(nameof(Version));
            }

            this._DeviceKey = DeviceKey;
            this._FwType = FirmwareType;
            this._Version = Version;
        }

        private readonly string _DeviceKey;
        public string DeviceKey => _DeviceKey;

        private readonly FwType _FwType;
        public FwType FirmwareType => _FwType;

        private readonly FwVersion _Version;
        public FwVersion Version => _Version;

        /// <summary>
        /// Value is true only when the device key matches and the device reports a version for this
        /// firmware type that is greater than the rule's version. IsError is set when the device
        /// reports no version for the type, or when the rule's version has a revision, the device's
        /// has none and == finds them equal. For example, specs with no entry for the rule's
        /// firmware type give Value false and IsError true.
        /// </summary>
        public FwInstallCompareRetVal Compare(DeviceFwSpecs FwSpecs)
        {
            if (FwSpecs == null)
            {
                throw new System.ArgumentNullException(nameof(FwSpecs));
            }

            var version = FwSpecs.GetVersion(this._FwType);
            bool value = FwSpecs.DeviceKey == _DeviceKey && (version != null && version > _Version);
            bool isError = (version == null) || ((_Version.HasRevision && !version.HasRevision && version == _Version));

            return new FwInstallCompareRetVal(value, isError);
        }
    }
}
