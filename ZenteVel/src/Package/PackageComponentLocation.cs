/*
 * Immutable record of where a package component lives: its package path, its file name and a
 * location exposed as Url.
 */
namespace ZenteVel.Package
{
    public class PackageComponentLocation
    {
        private string _PackagePath;
        private string _FileName;
        private string _Url;

        public PackageComponentLocation(string PackagePath, string FileName, string FilePath)
        {
            _PackagePath = PackagePath;
            _FileName = FileName;
            // The constructor's FilePath argument is what the Url property returns.
            _Url = FilePath;
        }

        public string PackagePath
        {
            get{ return _PackagePath; }
        }

        public string FileName
        {
            get { return _FileName; }
        }

        public string Url
        {
            get { return _Url; }
        }
    }
}
