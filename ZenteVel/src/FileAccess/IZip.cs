using System.IO;

namespace ZenteVel.FileAccess
{
    public interface IZip
    {
        /// <summary>
        /// Check this before Open when the stream may not be a zip.
        /// </summary>
        bool IsZip(Stream ZipPackage);

        MemoryStream UnZipSingleFile(string FileToExtract, Stream ZipPackage);

        MemoryStream ZipSingleFile(string FileName, Stream FileData);

        /// <summary>
        /// Open keeps the package for later indexer lookups, unlike the single-file calls, which
        /// each take their own stream.
        /// </summary>
        void Open(Stream ZipPackage);

        void CloseZipPackage();

        /// <summary>
        /// Indexer into the package most recently passed to Open; use it only between Open and
        /// CloseZipPackage.
        /// </summary>
        MemoryStream this[string FilePathName] { get; }


        /// <summary>
        /// Sets the password for the zip file.
        /// </summary>
        /// <remarks>Setting the password is only useful for extracting (UnZipping) operations.
        /// It will not affect Zipping operations.</remarks>
        string Password { set; }
    }
}
