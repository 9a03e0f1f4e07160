/*
 * Keeps one process-wide file accessor; FileAccessor returns null until Init is called, and a
 * later Init replaces it.
 */
namespace ZenteVel.FileAccess
{
    public static class FileSystemAccess
    {
        private static IFileAccess _FileAccess;

        public static IFileAccess FileAccessor
        {
            get
            {
                return _FileAccess;
            }
        }

        public static void Init(IFileAccess FileAccessor)
        {
            _FileAccess = FileAccessor;
        }
    }
}
