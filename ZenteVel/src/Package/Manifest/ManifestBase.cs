/*
 * Holds the version, memory map key and file location shared by all package manifest definitions,
 * and derives the file's path inside the package.
 */
using System;

using ZenteVel.Versioning;

namespace ZenteVel.Package.Manifest
{
    public class ManifestBase
    {
        public FwVersion Version { get; set; }
        public string MemoryMapKey { get; set; }

        private string _FileName, _FileUrl, _PackageUrl;
        public string FileName { get => _FileName; set => _FileName = value; }
        public string FileUrl { get => _FileUrl; set => _FileUrl = value; }
        public string PackageUrl { get => _PackageUrl; set => _PackageUrl = value; }
        /// <summary>
        /// Joins folder and name with no separator added, so FileUrl must end with its own
        /// separator; "dev/" and "a.xml" give "dev/a.xml".
        /// </summary>
        public string FilePathInPackage => FileUrl + FileName;
    }
}
