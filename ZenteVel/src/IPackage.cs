/*
 * Declares a package that can be loaded from a stream and saved to a memory stream. It can be
 * filled with main settings, a preview, properties and a settings data dump, which can be read
 * back.
 */
using System.IO;
using ZenteVel.Memory;

namespace ZenteVel
{
    public interface IPackage
    {
        void LoadPackage(Stream PackageStream);
        MemoryStream GetPackage();
        void AddMainSettings(MemoryStream Settings);
        void AddPreview(MemoryStream PreviewPart);
        void AddProperties(MemoryStream PropertiesPart);
        void AddDataDump(Mem SettingsData);
        Mem GetDataDump();
    }
}
