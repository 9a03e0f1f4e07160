/*
 * Pairs one memory-map version with the firmware versions that use it, so DeviceMng can translate
 * in either direction.
 */
using System.Collections.Generic;
using ZenteVel.Versioning;

namespace ZenteVel.Package.Device
{
    public class FwMap
    {
        public List<FwVersion> FirmwareVersions
        {
            get;
            set;
        }
        
        public FwVersion MemoryMapVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Compares with the == operator, whereas DeviceMng.GetFirmwareVersions matches memory-map
        /// versions with IsEqual.
        /// </summary>
        public bool ContainsFw(FwVersion VersionToCompare)
        {
            foreach (FwVersion Ver in FirmwareVersions)
            {
                if (Ver == VersionToCompare)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True as soon as any of this map's firmware versions appears in the given list.
        /// </summary>
        public bool ContainsFw(List<FwVersion> FwVersions)
        {
            foreach (FwVersion Ver in FirmwareVersions)
            {
                if (FwVersions.Exists(x => x == Ver))
                    return true;
            }
            return false;
        }
    }
}
