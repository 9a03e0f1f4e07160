/*
 * Describes one conversion file in a package, taking its file name and URL from the package
 * component entry, the base path as package URL, and its key, version and memory map from the
 * parsed conversion info. The manager keys these by Key and keeps the highest version.
 */
using System;

using ZenteVel.Conversion;
using ZenteVel.FileAccess.Package;

namespace ZenteVel.Package.Manifest
{
    public class ConversionManifestDef : ManifestBase
    {
        public ConversionManifestDef()
            :base()
        {
        }

        public ConversionManifestDef(PackageComponentLocation MufInfo, ConversionXmlInfo ConversionInfo, string BasePath)
            : this()
        {
            FileName = MufInfo.FileName;
            FileUrl = MufInfo.Url;
            PackageUrl = BasePath;

            Key = ConversionInfo.Key;
            Version = ConversionInfo.Version;

            MemoryMapKey = ConversionInfo.MemoryMap;
        }

        public string Key { get; set; }
    }
}
