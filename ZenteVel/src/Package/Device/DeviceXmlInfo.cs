/*
 * Carries a device's header data. Key, Version, MemoryMap and MemoryMapVersion are plain
 * auto-properties. The hardware IDs live in a list created in the constructor, so HardwareIds is
 * never null and Add or AddRange append to it directly.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Versioning;
using ZenteVel.Package.Manifest;

namespace ZenteVel.Package.Device
{
    public class DeviceXmlInfo
    {
        private List<HidHwId> _HardwareIds;

        public DeviceXmlInfo()
        {
            // One is only the starting capacity; the list grows as IDs are added.
            _HardwareIds = new List<HidHwId>(1);
        }

        public string Key
        {
            get;
            set;
        }
        
        public FwVersion Version
        {
            get;
            set;
        }

        public List<HidHwId> HardwareIds
        {
            get{ return _HardwareIds; }
        }

        public string MemoryMap
        {
            get;
            set;
        }

        public FwVersion MemoryMapVersion
        {
            get;
            set;
        }

        public void Add(HidHwId HwId)
        {
            _HardwareIds.Add(HwId);
        }

        public void AddRange(List<HidHwId> HwId)
        {
            _HardwareIds.AddRange(HwId);
        }

        /// <summary>
        /// True at the first hardware ID whose Vid and Pid both match; false for an empty list.
        /// </summary>
        public bool Contains(int Vid, int Pid)
        {
            foreach (HidHwId Hw in _HardwareIds)
            {
                if (Hw.Vid == Vid && Hw.Pid == Pid)
                    return true;
            }

            return false;
        }
    }
}
