/*
 * Checks the start-up path: how command-line arguments are classified, that every ViewType of the
 * program's path interface resolves to an existing folder with one shared Logs folder, and that
 * the packages in a search folder load into ConfigManifestMng. The package tests call
 * SamplePackage.Load first and restore the global ConfigManifestMng in finally, because later
 * tests in the process read configurations from it.
 */
using System;
using System.IO;
using System.Linq;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.Main.AppEntry;
using EvlaLinConfigurator.Main.AppEntry.CmdArgs;
using EvlaLinConfigurator.Library.IO;
using Xunit;
using ZenteVel.FileAccess;
using ZenteVel.Package.Manifest;
using static EvlaLinConfigurator.Main.AppEntry.CmdArgs.CmdLineArgsHandler;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    public class StartTests
    {
        [Fact]
        public void CommandLineDecisions()
        {
            string Path;
            // A file association passes the settings file alone: it is opened.
            Assert.Equal(Command.OpenFile, Parse(new[] { @"C:\Users\me\unit 1.settings" }, out Path));
            Assert.Equal(@"C:\Users\me\unit 1.settings", Path);
            // A plain file path is handled by a new start and is not passed to a running instance.
            Assert.False(IsSecondInstanceCommand(new[] { @"C:\Users\me\unit 1.settings" }));

            // The programming argument takes the package after it, in either switch form.
            Assert.Equal(Command.Program, Parse(new[] { "-PROGRAM", "line.settings", "x" }, out Path));
            Assert.Equal("line.settings", Path);
            // With no argument after it, the programming switch yields Invalid, because the path
            // it needs is missing.
            Assert.Equal(Command.Invalid, Parse(new[] { "/program" }, out Path));

            // "/close" is for a running instance only; a plain start is not.
            Assert.True(IsSecondInstanceCommand(new[] { "/close" }));
            Assert.False(IsSecondInstanceCommand(new string[0]));
            Assert.Equal(Command.None, Parse(new string[0], out Path));
        }

        [Fact]
        public void EveryViewHasAnExistingFolderAndTheLogsLieWhereTheReportTakesThem()
        {
            IFileAccess Paths = AppPaths.GetInterface();
            foreach (ViewType View in Enum.GetValues(typeof(ViewType)))
            {
                // The view name is the failure message, so a failing run names the view whose
                // folder is missing.
                Assert.True(Paths.GetDirectory(View, string.Empty).Exists, View.ToString());
            }

            // Configurator.CreateLogFolder (LogPath "Logs"), ZenteVel's Log.LogsFolder and the trace listener's file.
            Assert.Equal(Paths.GetFullPath(ViewType.CommonAppSettings, "Logs"), Paths.GetFullPath(ViewType.AppData, "Logs"));
            Assert.Equal(Paths.GetFullPath(ViewType.CommonAppSettings, "Logs"), Paths.GetFullPath(ViewType.Host, "Logs"));
            // A null relative path yields null here, not the base folder.
            Assert.Null(Paths.GetFullPath(ViewType.CommonAppSettings, null));
        }

        [Fact]
        public void StartLoadsThePackagesOfTheSearchFolder()
        {
            SamplePackage.Load();
            ConfigManifestMng Before = ConfigManifestMng.Get();
            try
            {
                // PackageSearchDir is a global setting; pointing it at the build folder makes
                // AppPackages.Load find Sample.drcP there.
                Configurator.GetSettings().PackageSearchDir = SamplePackage.PackageFolder;
                // Clearing the manager first means the keys asserted below come from this load and
                // not from SamplePackage.Load.
                ConfigManifestMng.Set(null);

                AppPackages.Load();

                // Sorting the keys makes the assertion independent of the order in which
                // configurations load.
                Assert.Equal(new[] { "CFG_EVLALIN", "CFG_GSC400" }, ConfigManifestMng.Get().Configs.Select(c => c.Key).OrderBy(k => k));
            }
            finally
            {
                // Restores the search folder and the manager, so later tests see the
                // configurations SamplePackage loaded.
                Configurator.GetSettings().PackageSearchDir = ".";
                ConfigManifestMng.Set(Before);
            }
        }

        [Fact]
        public void APackageWithoutManifestIsSkippedAndTheOthersLoad()
        {
            SamplePackage.Load();
            ConfigManifestMng Before = ConfigManifestMng.Get();
            string Folder = Path.Combine(SamplePackage.Root, "NoManifest");
            Directory.CreateDirectory(Folder);
            using (var Zip = new Ionic.Zip.ZipFile())
            {
                Zip.AddEntry("Readme.txt", "no manifest");
                // A valid zip with only a text entry, so it has no manifest.
                Zip.Save(Path.Combine(Folder, "Empty.drcP"));
            }
            File.Copy(Path.Combine(SamplePackage.PackageFolder, "Sample.drcP"), Path.Combine(Folder, "Sample.drcP"));
            try
            {
                // Its manifest file lies in the test folder, separate from the Manifest.xml under
                // Root.
                var Rpf = new RpfMng(new ZipIo(), new FileIO(), new FileIO(Path.Combine(Folder, "Manifest.xml")));
                Rpf.AddFolder(Folder);
                Rpf.SearchAndLoadRpfs();
                // Both configurations of Sample.drcP load even though Empty.drcP, lying beside it,
                // has no manifest.
                Assert.Equal(new[] { "CFG_EVLALIN", "CFG_GSC400" }, ConfigManifestMng.Get().Configs.Select(c => c.Key).OrderBy(k => k));
            }
            finally
            {
                ConfigManifestMng.Set(Before);
            }
        }
    }
}
