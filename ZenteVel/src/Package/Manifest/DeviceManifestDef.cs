/*
 * Describes one device file in a package, together with the HID vendor and product ID pairs that
 * identify the device. The manager finds devices by key or by an ID pair, and Convert turns a
 * definition back into device info.
 */
using System;
using System.Collections.Generic;

using ZenteVel.FileAccess.Package;
using ZenteVel.Package.Device;

namespace ZenteVel.Package.Manifest
{
    public class DeviceManifestDef : ManifestBase
    {
        public DeviceManifestDef()
            : base()
        {
            CommonInit();
        }

        /// <summary>
        /// The null checks run only after this() has created the hardware ID list, so a thrown
        /// exception leaves no half-filled object in use.
        /// </summary>
        public DeviceManifestDef(PackageComponentLocation MufInfo, DeviceXmlInfo DeviceInfo, string BasePath)
            : this()
        {
            if (MufInfo == null)
            {
                throw new ArgumentNullException(nameof(MufInfo));
            }

            if (DeviceInfo == null)
            {
                throw new ArgumentNullException(nameof(DeviceInfo));
            }

            FileName = MufInfo.FileName;
            FileUrl = MufInfo.Url;
            PackageUrl = BasePath;

            Key = DeviceInfo.Key;
            Version  = DeviceInfo.Version;

           MemoryMapKey = DeviceInfo.MemoryMap;
            // Calling this again creates a fresh empty hardware ID list, replacing the one made by
            // the chained constructor.
            CommonInit();
        }

        private void CommonInit()
        {
            this._HwIds = new List<HidHwId>(1);
        }

        public string Key { get; set; }

        private List<HidHwId> _HwIds;
        /// <summary>
        /// Returns the live list, so IDs added through it are seen by Contains and by the manager's
        /// vendor and product lookup.
        /// </summary>
        public List<HidHwId> HwIds
        {
            get => _HwIds;
        }

        public void Add(HidHwId HwIds)
        {
            this._HwIds.Add(HwIds);
        }

        public void AddRange(List<HidHwId> HwIds)
        {
            this._HwIds.AddRange(HwIds);
        }

        /// <summary>
        /// Copies key, version, hardware IDs and memory map key into new device info; file location
        /// fields are not carried over.
        /// </summary>
        public DeviceXmlInfo Convert()
        {
            
            var returnObj = new DeviceXmlInfo()
            {
                Key = this.Key,
                Version = this.Version
            };

            returnObj.AddRange(HwIds);

            returnObj.MemoryMap = this.MemoryMapKey;
            
            return returnObj;
        }

        /// <summary>
        /// True when any stored pair matches both IDs exactly; an empty list gives false.
        /// </summary>
        public bool Contains(int Vid, int Pid)
        {
            foreach (HidHwId id in _HwIds)
            {
                if (id.Vid == Vid && id.Pid == Pid)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
