/*
 * Declares reading a package entry synchronously into a MemoryStream.
 */
using System.IO;

namespace ZenteVel.FileAccess.Package
{
    public interface IManifestPackageEntryRead
    {
        MemoryStream OpenSync();
    }
}
