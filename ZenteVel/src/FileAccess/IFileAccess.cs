/*
 * Declares resolving a path relative to a ViewType base, as a string or a DirectoryInfo.
 */
using System.IO;

namespace ZenteVel.FileAccess
{
    public interface IFileAccess
    {
        string GetFullPath(ViewType basePath, string relativePath);

        DirectoryInfo GetDirectory(ViewType basePath, string relativePath);
    }
}
