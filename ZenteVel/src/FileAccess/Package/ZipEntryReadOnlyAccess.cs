/*
 * Reads a single named entry out of a zip package by loading the package file into memory, opening
 * it as a zip and returning the entry's stream rewound to its start.
 */
namespace ZenteVel.FileAccess.Package
{
    using System.IO;
    public class ZipEntryReadOnlyAccess : IManifestPackageEntryRead
    {
        private readonly IFileIO _File;
        private readonly IZip _Zip;
        private readonly string _ZipEntryUrl;

        public ZipEntryReadOnlyAccess(IFileIO File, IZip Zip, string ZipEntryUrl)
        {
            _File = File;
            _Zip = Zip;
            _ZipEntryUrl = ZipEntryUrl;
        }
        public MemoryStream OpenSync()
        {
            MemoryStream st;
            // The package stream is disposed as soon as the entry has been looked up; a missing
            // entry comes back as null.
            using (MemoryStream ms = _File.OpenSync())
            {
                _Zip.Open(ms);
                st = _Zip[_ZipEntryUrl];
            }
            if (st != null)
            {
                st.Position = 0;
            }
            return st;
        }
    }
}
