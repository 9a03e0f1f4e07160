/*
 * Builds the global package manifest that records what each package file contributes.
 * SearchAndLoadRpfs first tries to reuse the stored manifest file. It accepts that file only if it
 * parses, lists at least one package, and every listed package exists and opens as a zip.
 * Otherwise it starts a new manager and scans every folder given to AddFolder for package files.
 * For each package it reads the inner Manifest.muf and registers configuration, culture, device,
 * firmware and conversion entries. It then saves the result, so AddFolder calls must come before
 * SearchAndLoadRpfs.
 */
using System.Xml.Linq;
using EvlaLinConfigurator.Library.Xml.ConfigManifest;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.Conversion;
using EvlaLinConfigurator.UiCore.Culture;
using ZenteVel.ConfigMng;
using ZenteVel.Conversion;
using ZenteVel.Culture;
using ZenteVel.Package;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Package.Culture;
using System.Collections.Generic;
using System.IO;
using ZenteVel.FileAccess;
using static ZenteVel.FileAccess.FileSystemAccess;
namespace EvlaLinConfigurator.Main
{
    internal class RpfMng
    {
        /// <summary>
        /// Used to build the search pattern "*.drcP".
        /// </summary>
        private const string PACKAGE_EXTENSION = "drcP";
        private const string MANIFEST_FILE_NAME = "Manifest.muf";

        /// <summary>
        /// Only scanned when the stored manifest is rejected. Packages load in folder order, then
        /// in the order each search returns them.
        /// </summary>
        private readonly List<string> _SearchFolders;
        /// <summary>
        /// Set only by SearchAndLoadRpfs. LoadRpf and every Process method add entries to it, so
        /// they need that call to have run first.
        /// </summary>
        private ConfigManifestMng _ManifestManager;
        private readonly IFileIO _ManifestPath;
        private readonly IFileIoFactory _FileFactory;
        private readonly IZipFactory _ZipFactory;

        public RpfMng(IZipFactory Zip, IFileIoFactory FileIO, IFileIO ManifestPath)
        {
            _ZipFactory = Zip;
            _FileFactory = FileIO;
            _ManifestPath = ManifestPath;
            _SearchFolders = new List<string>(1);
        }

        public void AddFolder(string FolderPath)
        {
            _SearchFolders.Add(FolderPath);
        }

        public void SearchAndLoadRpfs()
        {
            // These static handlers are installed before either branch, so they are also in place
            // when the stored manifest is reused.
            DeviceMng.XmlHandler = new DeviceMngXml();
            ConversionMng.FileHandler = new ConversionXmlFileHandler();

            if (_ManifestPath.Exists())
            {
                MemoryStream Manifest = _ManifestPath.OpenSync();
                ConfigManifestMng Mgr = new ConfigManifestMng(_FileFactory, _ZipFactory);
                
                // The && chain short-circuits, so Packages is only read after LoadFromXml
                // succeeds. A stored manifest with zero packages is always rejected here, which
                // makes an empty saved manifest trigger a fresh scan on the next start.
                if ((ConfigManifestXml.LoadFromXml(Mgr, Manifest)) && (Mgr.Packages != null) && (Mgr.Packages.Count != 0) && (ManifestPackagesOk(Mgr)))
                {
                    ConfigManifestMng.Set(Mgr);
                    _ManifestManager = Mgr;
                    return;
                }
            }
            
            //Fill new
            _ManifestManager = new ConfigManifestMng(_FileFactory, _ZipFactory);
            // The new manager is published globally before any package is loaded, and LoadRpf
            // fills it afterwards.
            ConfigManifestMng.Set(_ManifestManager);

            List<string> Rpfs = new List<string>();
            foreach (string SearchFolder in _SearchFolders)
            {
                Rpfs.AddRange(Configurator.SearchForFiles(SearchFolder, "*." + PACKAGE_EXTENSION));
            }

            if (Rpfs.Count > 0)
            {
                foreach (string Filename in Rpfs)
                {
                    LoadRpf(Filename);
                }
            }

            // The manifest is saved even when no package was found. As noted above, that empty
            // file is rejected on the next start.
            _ManifestManager.InitFinished();
            SaveManifest(_ManifestManager);
        }
        
        public void DeleteManifest()
        {
            _ManifestPath.Delete();
        }
        
        private bool ManifestPackagesOk(ConfigManifestMng Manifest)
        {
            if ((Manifest.Packages ?? new List<string>(0)).Count == 0) { return true; }
            
            foreach (var Package in Manifest.Packages)
            {
                // The first package path that is missing or not a zip rejects the whole stored
                // manifest.
                if (!_FileFactory.Create().Exists(Package)) { return false; }
                
                using (var PackageFile = _FileFactory.Create().OpenSync(Package))
                {
                    if (!_ZipFactory.Create().IsZip(PackageFile)) { return false; }
                }
            }
            return true;
        }

        private void SaveManifest(ConfigManifestMng mng)
        {
            using (MemoryStream ms = ConfigManifestXml.StoreToXml(mng))
            {
                _ManifestPath.SaveSync(ms);
            }
        }

        private void LoadRpf(string Url)
        {
            // Missing files, non-zip files and zips without a manifest are skipped silently and
            // are not recorded in the manifest.
            if (!File.Exists(Url)) { return; }
            // A file that is not a zip, or has no Manifest.muf, returns early, so its path is
            // never added to the manifest.
            MemoryStream RpfStream = _FileFactory.Create().OpenSync(Url);
            IZip Package =  _ZipFactory.Create();
            if (!Package.IsZip(RpfStream)) { return; }
            // IsZip reads from the stream, so the position is reset to 0 before Open reads the
            // archive from the start.
            RpfStream.Position = 0;
            Package.Open(RpfStream);
            MemoryStream MufStream = Package[MANIFEST_FILE_NAME];
            if (MufStream == null) { return; }
            XElement MufXml = XElement.Load(MufStream);
            ProcessRpfMuf(MufXml, Url, Package);
            _ManifestManager.AddPackagePath(Url);
        }

        /// <summary>
        /// Each section is read independently from the same muf element and added to the manager in
        /// this order.
        /// </summary>
        private void ProcessRpfMuf(XElement MufXml, string PackageUrl, IZip Package)
        {
            ProcessConfig(MufXml, PackageUrl, Package);
            ProcessCulture(MufXml, PackageUrl, Package);
            ProcessDevice(MufXml, PackageUrl, Package);
            ProcessFirmware(MufXml, PackageUrl);
            ProcessConverters(MufXml, PackageUrl, Package);
        }

        private void ProcessConfig(XElement MufXml, string PackageUrl, IZip Package)
        {
            List<PackageComponentLocation> ConfTree = Muf.GetMufXmlInfo(MufXml, "Configuration", PackageUrl);
            if (ConfTree == null) { return; }
            foreach (PackageComponentLocation ConfLoc in ConfTree)
            {
                // The entry name is Url and FileName joined without a separator. For example, Url
                // "cfg/" and FileName "a.xml" give "cfg/a.xml". A missing entry yields null and is
                // skipped.
                MemoryStream ConfXml = Package[ConfLoc.Url + ConfLoc.FileName];
                if (ConfXml != null)
                {                 
                    ConfigXmlInfo ConfInfo = ConfigSource.GetConfigInfo(XElement.Load(ConfXml));
                    _ManifestManager.Add(new ConfigManifestDef(ConfLoc, ConfInfo, PackageUrl));
                }
            }
        }
        
        private void ProcessCulture(XElement MufXml, string PackageUrl, IZip Package)
        {
            List<PackageComponentLocation> Culture = Muf.GetMufXmlInfo(MufXml, "Culture", PackageUrl);
            if (Culture == null) { return; }
            foreach (PackageComponentLocation CultureFile in Culture)
            {
                MemoryStream CltXml = Package[CultureFile.Url + CultureFile.FileName];
                if (CltXml != null)
                {
                    CultureSource CultureSrc = new CultureSource(XElement.Load(CltXml));
                    CultureXmlInfo Info = CultureSrc.GetCultureInfo();
                    _ManifestManager.Add(new CultureManifestDef(CultureFile, Info, PackageUrl));
                }
            }
        }
        
        private void ProcessDevice(XElement MufXml, string PackageUrl, IZip Package)
        {
            List<PackageComponentLocation> Device = Muf.GetMufXmlInfo(MufXml, "Device", PackageUrl);
            if (Device == null) { return; }
            foreach (PackageComponentLocation DevFile in Device)
            {
                MemoryStream DevXml = Package[DevFile.Url + DevFile.FileName];
                if (DevXml != null)
                {
                    DeviceXmlInfo Info = DeviceMng.GetDeviceInfo(DevXml);
                    DeviceManifestDef Mnf = new DeviceManifestDef(DevFile, Info, PackageUrl);
                    // The device's hardware ids are copied onto its manifest entry.
                    Mnf.AddRange(Info.HardwareIds);
                    _ManifestManager.Add(Mnf);
                }
            }
        }
        
        private void ProcessFirmware(XElement MufXml, string PackageUrl)
        {
            // Firmware entries are parsed from the muf itself rather than from separate files
            // inside the package. Each entry is then stamped with the package path.
            List<FwManifestDef> FwList = FirmwareDefXml.ParseManifest(MufXml);

            foreach (FwManifestDef FwDef in FwList)
            {
                FwDef.PackageUrl = PackageUrl;
            }

            _ManifestManager.AddRange(FwList);
        }
        
        private void ProcessConverters(XElement MufXml, string PackageUrl, IZip Package)
        {
            List<PackageComponentLocation> Converters = Muf.GetMufXmlInfo(MufXml, "Conversion", PackageUrl);
            if (Converters == null) { return; }
            foreach (PackageComponentLocation ConvLoc in Converters)
            {
                MemoryStream ConvXml = Package[ConvLoc.Url + ConvLoc.FileName];

                if (ConvXml != null)
                {
                    ConversionXmlInfo Info = ConversionMng.GetInfo(ConvXml);
                    _ManifestManager.Add(new ConversionManifestDef(ConvLoc, Info, PackageUrl));
                }
            }
        }
    }
}
