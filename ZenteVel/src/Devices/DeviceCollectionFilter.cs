/*
 * Decides whether devices and memory maps pass a filter built from optional parts: a list of
 * device keys, a memory map name and a minimum memory map version. A part that was never set lets
 * everything through for its own check, so a new filter passes every device and map, and IsEmpty
 * reports true. DoesMeetAnyDevice and FilterDevices both call DoesMeetDevice once per key. Memory
 * map checks are separate and never look at the device keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.Versioning;



namespace ZenteVel.Devices
{
    public class DeviceCollectionFilter
    {
        /// <summary>
        /// Null means there is no device restriction; it is never set back to null once a key is
        /// added.
        /// </summary>
        private List<string> _deviceKeys = null;

        private string _memoryMap = null;

        /// <summary>
        /// Set only together with _memoryMap, so it is never non-null while _memoryMap is null.
        /// </summary>
        private ZenteVel.Versioning.FwVersion _memMapVersionCutoff = null;

        public DeviceCollectionFilter()
        {
        }

        public DeviceCollectionFilter(string deviceKey)
        {
            _deviceKeys = new List<string>(1) { deviceKey };
        }

        /// <summary>
        /// A null or empty list leaves the filter unrestricted, not matching nothing.
        /// </summary>
        public DeviceCollectionFilter(List<string> deviceKeys)
        {

            if (deviceKeys != null && deviceKeys.Count() > 0 )
            {
                _deviceKeys = deviceKeys;
            }
        }

        public bool IsEmpty()
        {
            bool ret = false;
            if ( _deviceKeys == null && _memoryMap == null && _memMapVersionCutoff == null)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// On an unrestricted filter, the first added key turns it into a filter that matches only
        /// the added keys.
        /// </summary>
        public void AddDevice(string deviceKey)
        {
            if (_deviceKeys == null)
            {
                _deviceKeys = new List<string>(1);
            }
            _deviceKeys.Add(deviceKey);
        }

        public void SetMemoryMapVersionCutoff(string memoryMap, FwVersion memoryMapVersion)
        {
            if (memoryMap == null)
            {
                throw new ArgumentNullException("memoryMap");
            }
            if (memoryMapVersion is null)
            {
                throw new ArgumentNullException("memoryMapVersion");
            }
            _memoryMap = memoryMap;
            _memMapVersionCutoff = memoryMapVersion;
        }

        /// <summary>
        /// Clears any version cutoff, so every version of this map passes.
        /// </summary>
        public void SetMemoryMap(string memoryMap)
        {
            if (memoryMap == null)
            {
                throw new ArgumentNullException("MemoryMap cannot be null.");
            }
            _memoryMap = memoryMap;
            _memMapVersionCutoff = null;
        }



        /// <summary>
        /// Compares with ordinal string equality; with no key list, every key passes, including
        /// null.
        /// </summary>
        public bool DoesMeetDevice(string deviceKey)
        {
            bool ret = false;
            if (_deviceKeys == null)
            {
                ret = true;
            }
            else
            {
                foreach (string dk in _deviceKeys)
                {
                    if (dk == deviceKey)
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns false for an empty list even on an unrestricted filter, because the loop never
        /// runs.
        /// </summary>
        public bool DoesMeetAnyDevice(List<string> deviceKeys)
        {
            bool ret = false;
            foreach (string key in deviceKeys)
            {
                ret = DoesMeetDevice(key);
                if (ret)
                {
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Without a key list, the caller's own list instance is returned; otherwise a new list
        /// holds the passing keys in input order. Example: a filter with keys A and B given [B, C]
        /// returns [B].
        /// </summary>
        public List<string> FilterDevices(List<string> deviceKeys)
        {
            List<string> ret;
            if (_deviceKeys == null)
            {
                ret = deviceKeys;
            }
            else
            {
                ret = new List<string>();
                foreach (string dk in deviceKeys)
                {
                    if (DoesMeetDevice(dk))
                    {
                        ret.Add(dk);
                    }
                }
            }

            return ret;
        }

        public bool DoesMeetMemoryMap(string memoryMap, FwVersion memoryMapVersion)
        {
            return DoesMeetMemoryMap(memoryMap, memoryMapVersion == null ? null : new List<FwVersion>() { memoryMapVersion });
        }

        /// <summary>
        /// Passes when no map is set, or when the names are equal and either no cutoff is set, no
        /// versions are given, or any given version is IsEqualToOrGreaterThan the cutoff. A
        /// different map name always fails once a map is set.
        /// </summary>
        public bool DoesMeetMemoryMap(string memoryMap, List<FwVersion> memoryMapVersions)
        {
            if (memoryMap == null)
            {
                throw new ArgumentNullException("memoryMap");
            }

            // A null list means the version is unknown and skips the cutoff test, but an empty
            // list is rejected.
            if (memoryMapVersions != null && memoryMapVersions.Count == 0)
            {
                throw new ArgumentException("Cannot be a empty collection.", "memoryMapVersions");
            }


            bool ret = false;
            if (_memoryMap == null && _memMapVersionCutoff is null)
            {
                ret = true;
            }
            else if (memoryMap == _memoryMap)
            {
                if (_memMapVersionCutoff is null || memoryMapVersions == null)
                {
                    ret = true;
                }
                else
                {
                    foreach (FwVersion ver in memoryMapVersions)
                    {
                        if (ver.IsEqualToOrGreaterThan(_memMapVersionCutoff))
                        {
                            ret = true;
                            break;
                        }
                    }
                }
            }

            return ret;
        }


    }
}
