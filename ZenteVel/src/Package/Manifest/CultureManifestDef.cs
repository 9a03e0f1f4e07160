/*
 * Describes one culture file in a package, with the base path as package URL and version, type and
 * memory map key taken from the parsed culture info. The manager keeps one entry per memory map
 * key and type pair, preferring the higher version.
 */
using System;

using ZenteVel.FileAccess.Package;
using ZenteVel.Package.Culture;
using ZenteVel.Versioning;

namespace ZenteVel.Package.Manifest
{
    public class CultureManifestDef : ManifestBase
    {
        public CultureManifestDef()
            :base()
        {
        }

        public CultureManifestDef(PackageComponentLocation MufInfo, CultureXmlInfo CultureInfo, string BasePath)
            :this()
        {
            FileName = MufInfo.FileName;
            FileUrl = MufInfo.Url;
            PackageUrl = BasePath;

            // The culture info carries its version in a form that must be turned into an
            // FwVersion, unlike the other definitions, which copy it.
            Version = new FwVersion(CultureInfo.Version);
            Type = CultureInfo.Type;
            MemoryMapKey = CultureInfo.MemMapKey;
        }

        public string Type { get; set; }
    }
}
