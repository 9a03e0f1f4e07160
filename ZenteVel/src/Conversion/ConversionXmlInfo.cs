/*
 * Holds the header values of a conversion file (key, version and memory map) as plain settable
 * properties with no checks; ConversionMng.GetInfo returns one built by the file handler.
 */
using System;
using ZenteVel.Versioning;

namespace ZenteVel.Conversion
{
    public class ConversionXmlInfo
    {
        private string _Key;
        private FwVersion _Version;
        private string _MemoryMap;

        public string Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        public FwVersion Version
        {
            get { return _Version; }
            set { _Version = value; }
        }

        public string MemoryMap
        {
            get { return _MemoryMap; }
            set { _MemoryMap = value; }
        }
    }
}
