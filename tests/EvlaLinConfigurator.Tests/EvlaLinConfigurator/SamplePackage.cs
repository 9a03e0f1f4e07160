using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore;
using ZenteVel.Package.Manifest;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.FileAccess;
using ZenteVel.GUI;
using ZenteVel.Setting;
using ZenteVel.Units;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    /// <summary>
    /// Sets the program up as its start does: the folders (CommonAppSettings.xml with the shipped
    /// defaults), the unit conversions, the zip object of the settings files, and the packages found by RpfMng in the
    /// folder where the build puts Sample.drcP.
    /// </summary>
    internal static class SamplePackage
    {
        private class Paths : IFileAccess
        {
            public string GetFullPath(ViewType basePath, string relativePath) => Path.Combine(Root, basePath.ToString(), relativePath ?? "");
            public DirectoryInfo GetDirectory(ViewType basePath, string relativePath) => new DirectoryInfo(GetFullPath(basePath, relativePath));
        }

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "evlalin-tests-" + Guid.NewGuid().ToString("N"));
        public static readonly string PackageFolder = AppDomain.CurrentDomain.BaseDirectory
            .Replace(Path.Combine("tests", "EvlaLinConfigurator.Tests"), "EvlaLinConfigurator");
        private static readonly object _Lock = new object();
        private static bool _Loaded;
        private static readonly List<ConfigSource> _Configs = new List<ConfigSource>();

        public static void Load()
        {
            lock (_Lock)
            {
                if (_Loaded) return;
                FileSystemAccess.Init(new Paths());
                UnitConverter.Init(new UnitSource());
                Directory.CreateDirectory(Path.Combine(Root, "CommonAppSettings"));
                Directory.CreateDirectory(Path.Combine(Root, "SystemCultures"));
                File.Copy(Path.Combine(PackageFolder, "CommonAppSettings.xml"), Path.Combine(Root, "CommonAppSettings", "CommonAppSettings.xml"));
                SettingsFactory.SetZipObject(new ZipIo());
                var Rpf = new RpfMng(new ZipIo(), new FileIO(), new FileIO(Path.Combine(Root, "Manifest.xml")));
                Rpf.AddFolder(PackageFolder);
                Rpf.SearchAndLoadRpfs();
                // SettingSender holds a WPF Visibility field, a type Mono cannot load, so the hosts
                // under test are built from the package's configurations without the sender; the
                // program's own ConfigSource buffer hands them to every host it creates.
                foreach (string Key in new[] { "CFG_EVLALIN", "CFG_GSC400" })
                {
                    XElement Xml = XElement.Load(ConfigManifestMng.Get().GetConfigIo(Key));
                    Xml.Element("Groups").Descendants("SettingSender").Remove();
                    _Configs.Add(new ConfigSource(Xml));
                }
                _Loaded = true;
            }
        }

        /// <summary>
        /// A host of the configuration with the en-US names that CommonAppSettings selects, set after
        /// the host is built (its name spacing measures text with WPF, which Mono lacks).
        /// </summary>
        public static ConfigUiHost Host(string ConfigKey)
        {
            Load();
            ConfigUiHost Host = ConfigUiHostFactory.Create(ConfigKey);
            string Culture = Configurator.GetCommonAppSettingKeyValue("CultureSelection");
            Host.UiSrc = new UiCulture(CultureMng.Get().Factory().GetCulture(Host.ConfigInfo.MemoryMap, Host.ConfigSrc.GetCultureSrc(Culture)), null);
            return Host;
        }

        public static T Item<T>(ConfigUiHost Host, string Key) where T : class => (T)Host.FindControl(Key);
    }
}
