/*
 * Reads and edits a settings package held in a MemoryStream that is loaded lazily from a file
 * path, taken from a caller's stream or created empty. Most operations go through OpenExec. It
 * checks that the bytes form a zip and classifies it as an OPC package or as a plain zip holding
 * /Settings.xml, adding a settings part to a plain zip. It then opens the stream as a
 * System.IO.Packaging Package and runs the given action, and disposing the package writes changes
 * back into the stream. Settings parts form a chain: a package-level settings relationship points
 * at the first part, and each part's own settings relationship points at the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using ZenteVel;
using ZenteVel.Logging;
using ZenteVel.FileAccess;
using ZenteVel.Setting;
using ZenteVel.Memory;

namespace EvlaLinConfigurator.Library.IO
{
    public class SettingsPackageIo : IPackage
    {
        #region fields...

        /// <summary>
        /// Result of OpenExec: OPC and ZIP mean the stream was usable, and the other values say why
        /// it was not.
        /// </summary>
        public enum PackageType
        {
            OPC = 0,
            ZIP,
            InvalidUrlError,
            InvalidPackageError,
            OtherError
        }

        public const string MAIN_SETTINGS_PART_NAME     = @"/Settings.xml";
        public const string FILE_PREVIEW_PART_NAME      = @"/Preview/SettingsPreview.html";
        public const string SETTINGS_PROPERTIES_NAME    = @"/docProps/pririlio.xml";
        private const string OPC_TYPES_XML          = @"/[Content_Types].xml";

        /// <summary>
        /// Relationship types that mark settings, firmware, preview and properties parts; every
        /// lookup below searches by these strings.
        /// </summary>
        private const string PACKAGE_SETTINGS_REL   = @"http://schemas.pririlio.ca/controllerSettings/2013/settings";
        private const string PACKAGE_FIRMWARE_REL   = @"http://schemas.pririlio.ca/controllerFirmware/2013/dfuFirmware";
        private const string PACKAGE_PREVIEW_REL     = @"http://schemas.pririlio.ca/controllerSettings/2016/relationships/preview";
        private const string PACKAGE_PROPERTIES_JALRIREX_REL = @"http://schemas.pririlio.ca/controllerSettings/2016/relationships/properties";

        private const string XML_MIME               = @"text/xml";
        private const string SETTINGS_MIME          = @"application/vnd.ca.pririlio.configurator.settings";
        private const string DFU_MIME               = @"application/octet-stream";
        private const string HTML_MIME              = @"text/html";

        private string _Url;
        private FileIO _Fio;
        private MemoryStream _MemStream;
        #endregion

        /// <summary>
        /// Builds a throwaway instance on the path and accepts both OPC packages and plain zips
        /// containing /Settings.xml.
        /// </summary>
        public static bool IsSettingsFile(string Uri)
        {
            return new SettingsPackageIo(Uri).IsSettingsFile();
        }
        /// <summary>
        /// The file is not read here; LoadStream reads it on the first operation that needs the
        /// stream. A null path leaves both the file accessor and the stream null.
        /// </summary>
        public SettingsPackageIo(string Url)
        {
            _Url = Url;

            if (_Url != null)
            {
                _Fio = new FileIO(_Url);
            }
        }
        public SettingsPackageIo(MemoryStream MemStream)
        {
            _MemStream = MemStream;
        }
        /// <summary>
        /// Opening with FileMode.Create and disposing at once leaves an empty package in the new
        /// stream, so the Add methods can later open it with FileMode.Open.
        /// </summary>
        public SettingsPackageIo()
        {
            _MemStream = new MemoryStream();

            using (Package pack = Package.Open(_MemStream, FileMode.Create, FileAccess.ReadWrite))
            {
            }
        }



        public MemoryStream MemStream
        {
            get { return _MemStream; }
        }
        public string Uri
        {
            get { return _Url ; }
        }
        /// <summary>
        /// Only valid after the parameterless or stream constructor; with the path constructor the
        /// stream is null until first loaded. The stream is emptied before copying, so no bytes
        /// of the previous package remain.
        /// </summary>
        public void LoadPackage(Stream PackageStream)
        {
            _MemStream.SetLength(0);
            _MemStream.Position = 0;
            PackageStream.CopyTo(_MemStream);
            _Fio = null;
            _Url = null;
        }
        /// <summary>
        /// Rewinds first so the caller reads the whole package from the start.
        /// </summary>
        public MemoryStream GetPackage()
        {
            _MemStream.Position = 0;
            return _MemStream;
        }

        /// <summary>
        /// The Add methods open the stream directly, without the zip checks of OpenExec; each opens
        /// and disposes its own Package, so every call is saved into the stream before it returns.
        /// </summary>
        public void AddMainSettings(MemoryStream Settings)
        {
            LoadStream();
            using (Package pack = Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                AddMainSettings(pack, Settings);
            }
        }
        public void AddPreview(MemoryStream PreviewPart)
        {
            LoadStream();
            using (Package pack = Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                Uri uri = new Uri(FILE_PREVIEW_PART_NAME, UriKind.Relative);
                // CreatePart throws if a part already exists at this URI, so calling this twice on
                // the same package fails here.
                PackagePart pPart = pack.CreatePart(uri, HTML_MIME, CompressionOption.Normal);

                PreviewPart.CopyTo(pPart.GetStream());

                pack.CreateRelationship(pPart.Uri, TargetMode.Internal, PACKAGE_PREVIEW_REL);
            }
        }
        public void AddProperties(MemoryStream PropertiesPart)
        {
            LoadStream();
            using (Package pack = Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                Uri uri = new Uri(SETTINGS_PROPERTIES_NAME, UriKind.Relative);
                PackagePart pPart = pack.CreatePart(uri, XML_MIME, CompressionOption.Normal);

                PropertiesPart.CopyTo(pPart.GetStream());

                pack.CreateRelationship(pPart.Uri, TargetMode.Internal, PACKAGE_PROPERTIES_JALRIREX_REL);
            }
        }
        public void AddDataDump(Mem SettingsData)
        {
            LoadStream();
            using (Package pack = Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                DataDumpPart ddp = new DataDumpPart();
                ddp.Create(pack, SettingsData);
            }
        }
        /// <summary>
        /// Returns the empty Mem created here if the package cannot be opened, since the action
        /// then never runs.
        /// </summary>
        public Mem GetDataDump()
        {
            // Load as generic Mem types
            Mem dataDump = new Mem();
            OpenExec((pack) =>
                {
                    DataDumpPart ddp = new DataDumpPart();
                    dataDump = ddp.ExtractMem(pack);
                         
                });

            return dataDump;
        }

        public bool IsSettingsFile()
        {
            // A null action only classifies the stream, though for a plain zip OpenExec still adds
            // the settings part into the stream.
            PackageType type = OpenExec(null);
            if (type == PackageType.OPC || type == PackageType.ZIP)
                return true;

            return false;
        }

        public Settings GetMainSettings()
        {
            Settings set = null;

            OpenExec((pack) =>
            {
                // Only the first package-level settings relationship is read; null is returned
                // when there is none or when the package cannot be opened.
                foreach (PackageRelationship packRel in pack.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
                {
                    PackagePart mainPart = pack.GetPart(packRel.TargetUri);
                    if (mainPart == null)
                        break;

                    SettingsFactory fac = new SettingsFactory();
                    fac.CreateSettingsFromXmlStream(mainPart.GetStream(FileMode.Open));
                    set = fac.Settings;
                    break;
                }
            });

            return set;
        }
        /// <summary>
        /// Null when the package has no settings chain or cannot be opened; otherwise one Settings
        /// per part, in chain order.
        /// </summary>
        public List<Settings> GetAllSettingsOc()
        {
            List<Settings> setList = null;

            OpenExec((pack) => 
            {
                setList = GetAllSettings(pack);      
            });

            return setList;
        }

        public MemoryStream GetFirmware()
        {
            
            MemoryStream dfuData = null;
            
            OpenExec((pack) =>
                {
                        // Only the first firmware relationship is read, and the result stays null
                        // without one.
                        foreach (PackageRelationship packRel in pack.GetRelationshipsByType(PACKAGE_FIRMWARE_REL))
                        {
                            PackagePart mainPart = pack.GetPart(packRel.TargetUri);
                            if (mainPart == null)
                                break;

                            dfuData = new MemoryStream();
                            // The whole part is copied (a single Read may return fewer bytes),
                            // then the stream is rewound to zero.
                            mainPart.GetStream().CopyTo(dfuData);
                            dfuData.Position = 0;
                            break;

                        }

                });

            return dfuData;
        }
        public PackFirmwareInfo GetFirmwareInfo()
        {

            // Returned unchanged, with _IsValid false, when there is no firmware relationship or
            // the package cannot be opened.
            PackFirmwareInfo pfi = default(PackFirmwareInfo);
            pfi._IsValid = false;

            OpenExec((pack) =>
            {
                foreach (PackageRelationship packRel in pack.GetRelationshipsByType(PACKAGE_FIRMWARE_REL))
                {
                    PackagePart mainPart = pack.GetPart(packRel.TargetUri);
                    if (mainPart == null)
                        break;

                    // The relationship Id carries the firmware details: it is split on
                    // underscores, fields 1 and 2 are parsed as hexadecimal and field 3 is kept as
                    // text, so an Id shaped like x_1A_2B_c gives 26, 43 and c. An Id with fewer
                    // than four fields, or with non-hex fields 1 and 2, throws here.
                    pfi = new PackFirmwareInfo(
                        mainPart.Uri.ToString(),
                        Convert.ToInt32(packRel.Id.Split('_')[1], 16),
                        Convert.ToInt32(packRel.Id.Split('_')[2], 16),
                        packRel.Id.Split('_')[3]
                    );

                    break;

                }

            });

            return pfi;
        }

        /// <summary>
        /// Returns 1 when the package could not be opened, because the action never runs, and 0
        /// once the firmware is written. Earlier firmware parts and relationships are removed
        /// first, so only the new firmware stays linked. It is copied from the stream's current
        /// position and stored uncompressed under the caller's relationship Id, which
        /// GetFirmwareInfo later parses.
        /// </summary>
        public int SaveFirmware(string PartName, MemoryStream Firmware, string RelationshipId)
        {
            int returnCode = 1;

            OpenExec((pack) =>
            {
                DeleteFirmware_Exec(pack);

                Uri uri = new Uri(CreateFirmwarePartUrl(PartName), UriKind.Relative);
                PackagePart partLoader = pack.CreatePart(uri, DFU_MIME, CompressionOption.NotCompressed);
                Firmware.CopyTo(partLoader.GetStream());
                pack.CreateRelationship(uri, TargetMode.Internal, PACKAGE_FIRMWARE_REL, RelationshipId);
                returnCode = 0;

            });
            return returnCode;
        }
        public void RemoveFirmware()
        {
            OpenExec((pack) =>
            {
                DeleteFirmware_Exec(pack);

            });
        }

        public List<SettingsPart> GetAllSettingsPartsInPackOc()
        {
            List<SettingsPart> parts = null;
            OpenExec((pack) => 
            {
                parts = GetAllSettingsPartsInPackage(pack);
            });

            return parts;
        }
        /// <summary>
        /// Deletes each listed part by its PartUrl; this method leaves relationships held by other
        /// parts that point at them as they are.
        /// </summary>
        public void DeleteSettingsPartsOc(List<SettingsPart> Parts)
        {
            if (Parts == null || Parts.Count == 0)
                return;

            OpenExec((pack) => 
            {
                foreach (SettingsPart part in Parts)
                {
                    Uri partUri = new Uri(part.PartUrl, UriKind.Relative);
                    PackagePart pack_part = pack.GetPart(partUri);
                    pack.DeletePart(partUri);
                }
            });
        }
        
        /// <summary>
        /// Stores the data as a new settings part whose URL is derived from the part's name and
        /// written back into Part.PartUrl. Linking the part into the chain is a separate call to
        /// AddSettingRelationshipChainsOc.
        /// </summary>
        public void AddSettingsPartOc(SettingsPart Part, MemoryStream DataToStore)
        {
            OpenExec((pack) =>
            {
                AddSettingsPart(pack, Part, DataToStore);
            });
        }
        public void AddSettingRelationshipChainsOc(List<SettingsPart> SettingsPartChain)
        {
            OpenExec((pack) =>
                {
                    AddSettingRelationshipChains(pack, SettingsPartChain);
                });
        }

        /// <summary>
        /// Does nothing unless the instance came from the path constructor, and LoadPackage clears
        /// the path. A file with the Settings extension is not overwritten: the package goes to
        /// Directory\FileName.image instead, while any other file is overwritten in place.
        /// </summary>
        public void SaveToFile()
        {
            if(_Fio != null)
            {
                _MemStream.Seek(0, SeekOrigin.Begin);

                if(_Fio.FileExtension == Settings.GetExtension())
                {
                    FileIO.SaveTo(_MemStream, (_Fio.Directory + @"\" + _Fio.FileName + ".image"));
                }
                else
                {
                    _Fio.Save(_MemStream);
                }
            }
        }

        /// <summary>
        /// Example: the part name Main Config becomes /Settings/Main_Config.xml; firmware URLs get
        /// /Firmware/ and no extension.
        /// </summary>
        public string CreateSettingsPartUrl(string PartName)
        {
            return "/Settings/" + ConvertToValidName(PartName) + ".xml";
        }
        public string CreateFirmwarePartUrl(string PartName)
        {
            return "/Firmware/" + ConvertToValidName(PartName);
        }

        #region private...
        private List<Settings> GetAllSettings(Package Pack)
        {
            List<SettingsPart> packSetList = GetAllSettingsPartsInPackage(Pack);

            if (packSetList != null)
            {
                List<Settings> setList = new List<Settings>(packSetList.Count);
                foreach (SettingsPart sPart in packSetList)
                {
                    PackagePart partLoader = Pack.GetPart(new Uri(sPart.PartUrl, UriKind.Relative));

                    SettingsFactory fac = new SettingsFactory();
                    fac.CreateSettingsFromXmlStream(partLoader.GetStream(FileMode.Open));

                    setList.Add(fac.Settings);
                }

                return setList;
            }

            return null;
        }

        /// <summary>
        /// Only spaces are replaced, and every other character is copied unchanged.
        /// </summary>
        private string ConvertToValidName(string Uri)
        {
            StringBuilder strContainer = new StringBuilder(Uri.Length);
            foreach(char chr in Uri)
            {
                if(chr != ' ')
                    strContainer.Append(chr);
                else
                    strContainer.Append("_");   // URI part names that contain reserved characters are invalid. [ PackUriHash ].
            }

            return strContainer.ToString();
        }
        private void DeleteFirmware_Exec(Package Pack)
        {
            // Ids and targets are gathered first and deleted afterwards, so the relationship
            // collection is not changed while it is being enumerated.
            List<string> rels = new List<string>();
            List<Uri> parts = new List<Uri>();

            foreach (PackageRelationship packRel in Pack.GetRelationshipsByType(PACKAGE_FIRMWARE_REL))
            {
                rels.Add(packRel.Id);
                parts.Add(packRel.TargetUri);
            }

            foreach (string rel in rels)
                Pack.DeleteRelationship(rel);

            foreach (Uri part in parts)
                Pack.DeletePart(part);
        }
        /// <summary>
        /// Relinks the given parts in list order: each part loses its existing settings
        /// relationships and, except the last, gains one to the next. For parts a, b and c this
        /// leaves a linked to b, b linked to c, and c with none, which ends the chain. The
        /// package-level link to the first part is not changed, and every PartUrl must name an
        /// existing part.
        /// </summary>
        private void AddSettingRelationshipChains(Package Pack, List<SettingsPart> SettingsPartChain)
        {
            for (int i = 0; i < SettingsPartChain.Count; ++i)
            {
                PackagePart pack_part = Pack.GetPart(new Uri(SettingsPartChain[i].PartUrl, UriKind.Relative));

                // delete old relations...
                List<string> rels = new List<string>();
                foreach (PackageRelationship packRel in pack_part.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
                {
                    rels.Add(packRel.Id);
                }
                foreach (string str in rels)
                {
                    pack_part.DeleteRelationship(str);
                }

                if (i == SettingsPartChain.Count - 1)
                    break;

                // now create...
                pack_part.CreateRelationship(new Uri(SettingsPartChain[i + 1].PartUrl, UriKind.Relative), TargetMode.Internal, PACKAGE_SETTINGS_REL);
            }
        }
        private void AddSettingsPart(Package Pack, SettingsPart Part, MemoryStream DataToStore)
        {
            Part.PartUrl = CreateSettingsPartUrl(Part.PartName);

            Uri uri = new Uri(Part.PartUrl, UriKind.Relative);
            PackagePart pPart = Pack.CreatePart(uri, SETTINGS_MIME, CompressionOption.Normal);

            // Rewinds the data so the whole stream is stored wherever the caller left its
            // position.
            DataToStore.Position = 0;
            DataToStore.CopyTo(pPart.GetStream());   
        }
        /// <summary>
        /// Walks the chain from the package-level settings relationship, following each part's
        /// first settings relationship until a part has none. The SettingsPart entries carry only
        /// the part URL. Returns null when the package has no settings relationship.
        /// </summary>
        private List<SettingsPart> GetAllSettingsPartsInPackage(Package Pack)
        {
            PackagePart fromOpc = GetSettingsPartFromPackRel(Pack);

            if (fromOpc != null)
            {
                List<SettingsPart> vec = new List<SettingsPart>();
                vec.Add(new SettingsPart(null, fromOpc.Uri.ToString()));

                for (PackagePart loader = GetSettingsPartFromPartRel(Pack, fromOpc); loader != null; loader = GetSettingsPartFromPartRel(Pack, loader))
                {
                    vec.Add(new SettingsPart(null, loader.Uri.ToString()));
                }
                return vec;
            }
            return null;
        }

        private PackagePart GetSettingsPartFromPartRel(Package Pack, PackagePart SettingsPart)
        {
            PackagePart parter = null;

            if (SettingsPart != null)
            {
                foreach (PackageRelationship relation in SettingsPart.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
                {
                    parter = Pack.GetPart(relation.TargetUri);
                    break;
                }
            }
            return parter;
        }
        /// <summary>
        /// Null if there is no settings relationship or if its target part does not exist.
        /// </summary>
        private PackagePart GetSettingsPartFromPackRel(Package Pack)
        {
            PackagePart parter = null;

            foreach (PackageRelationship packRel in Pack.GetRelationshipsByType(PACKAGE_SETTINGS_REL))
            {
                if (!Pack.PartExists(packRel.TargetUri))
                {
                    break;
                }

                parter = Pack.GetPart(packRel.TargetUri);
                break;
            }

            return parter;
        }

        /// <summary>
        /// With the path constructor this reads the file on first use, and the loaded stream is
        /// kept for all later calls.
        /// </summary>
        private void LoadStream()
        {
            if (_MemStream == null)
                _MemStream = _Fio.Load();
        }

        private PackageType OpenExec(Action<Package> Action)
        {
            LoadStream();

           if (_MemStream == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExec. Error loading file into stream");
                return PackageType.OtherError;
            }

            return OpenExecSteam(Action);
        }
        private PackageType OpenExecSteam(Action<Package> Action)
        {
            // The stream is rewound before each step because the zip check, the zip reader and
            // Package.Open each read from the current position; passing false makes IsZipFile
            // check the structure without test-extracting entries.
            _MemStream.Seek(0, SeekOrigin.Begin);
            if(Ionic.Zip.ZipFile.IsZipFile(_MemStream, false) == false)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExecSteam. Not a valid zip file.");
                return PackageType.InvalidPackageError;
            }

            MemoryStream zipStr = null;
            _MemStream.Seek(0, SeekOrigin.Begin);
            PackageType type;

            using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(_MemStream))
            {
                type = VerifyPackage(zipFile);
                // For a plain zip the /Settings.xml bytes are copied out while the zip reader is
                // still open, because the stream is reopened as a Package below.
                if (type == PackageType.ZIP)
                {
                    zipStr = GetSettingsFromZip(zipFile);
                }
                else if (type != PackageType.OPC)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExecSteam. Unknown package. Not Zip or OPC.");
                    return type;
                }
            }

            _MemStream.Seek(0, SeekOrigin.Begin);
            using (Package pack = Package.Open(_MemStream, FileMode.Open, FileAccess.ReadWrite))
            {
                if (pack == null)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>OpenExecSteam. Cannot open package.");
                    return PackageType.InvalidPackageError;
                }

                if (type == PackageType.ZIP)
                {
                    // ConvertZip adds the extracted settings as a linked settings part and flushes
                    // before the action runs, so the action sees the same layout as in an OPC
                    // package.
                    ConvertZip(pack, zipStr);
                }

                if (Action != null)
                    Action(pack);
            }

            return type;
        }

        private void ConvertZip(Package Pack, MemoryStream Settings)
        {
            AddMainSettings(Pack, Settings);
            Pack.Flush();
        }

        /// <summary>
        /// Used both by AddMainSettings(MemoryStream) and by the plain-zip conversion. It copies
        /// the settings from their current position into /Settings.xml and links the part from the
        /// package root, which makes it the head of the settings chain.
        /// </summary>
        public void AddMainSettings(Package Pack, MemoryStream Settings)
        {
            Uri priUri = new Uri(MAIN_SETTINGS_PART_NAME, UriKind.Relative);
            PackagePart pPart = Pack.CreatePart(priUri, XML_MIME, CompressionOption.Normal);

            Settings.CopyTo(pPart.GetStream());
            Pack.CreateRelationship(pPart.Uri, TargetMode.Internal, PACKAGE_SETTINGS_REL);
        }

        private PackageType VerifyPackage(Ionic.Zip.ZipFile Zip)
        {
            // The content types entry marks an OPC package; without it, /Settings.xml must be
            // present for the zip to count as a plain settings zip.
            if (Zip[OPC_TYPES_XML] != null)
                return PackageType.OPC;

            if (Zip[MAIN_SETTINGS_PART_NAME] == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>VerifyPackage. Settings.xml does not exist in package.");
                return PackageType.InvalidPackageError;
            }

            return PackageType.ZIP;
        }
        private MemoryStream GetSettingsFromZip(Ionic.Zip.ZipFile Zip)
        {
            Ionic.Zip.ZipEntry entry = Zip[MAIN_SETTINGS_PART_NAME];

            if (entry == null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "SettingsPackageIo>GetSettingsFromZip. Settings.xml does not exist in package.");
                return null;
            }

            MemoryStream settingsStr = new MemoryStream();
            entry.Extract(settingsStr);
            settingsStr.Position = 0;

            return settingsStr;
        }
        #endregion
    }
}
