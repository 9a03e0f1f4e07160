/*
 * Wraps the DotNetZip library for single-entry zip and unzip calls, and for reading entries from
 * an archive held open between Open and CloseZipPackage. A password set through Password is used
 * for every extraction and copied to the instances made by Create.
 */
using Ionic.Zip;
using System.IO;
using ZenteVel.FileAccess;
using ZenteVel;

namespace EvlaLinConfigurator.Library.IO
{
    public class ZipIo : IZip, IZipFactory
    {
        #region fields..  
        private ZipFile _ZipPackage;
        private string _Pw;          // password
        #endregion

        public string Password { set { _Pw = value; } }

        public bool IsZip(Stream ZipPackage)
        {
            return ZipFile.IsZipFile(ZipPackage, false);
        }

        /// <summary>
        /// Returns null when the entry is missing; otherwise returns the extracted bytes rewound to
        /// the start.
        /// </summary>
        public MemoryStream UnZipSingleFile(string FileToExtract, Stream ZipPackage)
        {
            using (ZipFile zFile = ZipFile.Read(ZipPackage))
            {
                MemoryStream o = new MemoryStream();
                ZipEntry entry = zFile[FileToExtract];

                if (entry == null)
                    return null;

                if (_Pw == null)
                    entry.Extract(o);
                else
                    entry.ExtractWithPassword(o, _Pw);

                o.Position = 0;
                return o;
            }
        }
        public MemoryStream ZipSingleFile(string FileName, Stream FileData)
        {
            using (ZipFile zFile = new ZipFile())
            {
                // A value of -1 turns off DotNetZip's parallel deflate for this archive.
                zFile.ParallelDeflateThreshold = -1;

                // The input is rewound so the whole stream is stored; it is read only when Save
                // runs, so it must stay open until then.
                FileData.Position = 0;
                zFile.AddEntry(FileName, FileData);

                MemoryStream o = new MemoryStream();
                zFile.Save(o);

                o.Position = 0;
                return o;
            }
        }

        /// <summary>
        /// A null stream makes the indexer return null until another Open.
        /// </summary>
        public void Open(System.IO.Stream ZipPackage)
        {
            if (ZipPackage == null)
            {
                _ZipPackage = null;
                return;
            }
            _ZipPackage = Ionic.Zip.ZipFile.Read(ZipPackage);
        }

        public MemoryStream this[string FilePathName]
        {
            get
            {
                // Null when no archive is open or the entry is missing.
                if (_ZipPackage == null)
                    return null;

                MemoryStream memStr = new MemoryStream(); ;
                ZipEntry entry = _ZipPackage[FilePathName];
                if (entry == null)
                    return null;
                if (_Pw == null)
                    entry.Extract(memStr);
                else
                    entry.ExtractWithPassword(memStr, _Pw);

                memStr.Position = 0;
                return memStr;
            }
        }
       
        public void CloseZipPackage()
        {
            if (_ZipPackage != null)
            {
                _ZipPackage.Dispose();
                _ZipPackage = null;
            }
        }

        /// <summary>
        /// The new instance shares only the password, not an open archive.
        /// </summary>
        public IZip Create()
        {
            ZipIo zIo = new ZipIo();
            zIo.Password = _Pw;

            return zIo;
        }
    }
}
