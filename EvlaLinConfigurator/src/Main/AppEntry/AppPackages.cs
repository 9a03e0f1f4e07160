using EvlaLinConfigurator.Library.IO;
using ZenteVel.FileAccess;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.Main.AppEntry
{
    /// <summary>
    /// Loads the device packages at start (GuiMng.Create), so that ConfigManifestMng knows the
    /// configurations, devices, cultures and firmware before any view or device search.
    /// </summary>
    internal static class AppPackages
    {
        /// <summary>
        /// The manifest of the packages found, kept between starts in the settings folder.
        /// </summary>
        private const string MANIFEST_CACHE = "ConfigManifest.xml";

        internal static void Load()
        {
            RpfMng Packages = new RpfMng(
                new ZipIo(),
                new FileIO(),
                new FileIO(FileSystemAccess.FileAccessor.GetFullPath(ViewType.CommonAppSettings, MANIFEST_CACHE)));

            // The setting may name a folder of its own; relative to the program's folder, which
            // is searched when nothing is set.
            Packages.AddFolder(FileSystemAccess.FileAccessor.GetFullPath(
                ViewType.AddonsInstallPath,
                Configurator.GetSettings().PackageSearchDir ?? string.Empty));
            Packages.SearchAndLoadRpfs();

            // Settings files are zips too.
            SettingsFactory.SetZipObject(new ZipIo());
        }
    }
}
