/*
 * Declares getting read access to one entry, addressed by package and entry URLs.
 */
namespace ZenteVel.FileAccess.Package
{
    public interface IManifestPackageEntryFactory
    {
        IManifestPackageEntryRead GetReadOnlyAccess(string PackageUrl, string EntryUrl);
    }
}
