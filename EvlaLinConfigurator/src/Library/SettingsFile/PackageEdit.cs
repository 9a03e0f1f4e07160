/*
 * Stages edits to a settings package (reordering, adding and removing settings parts, and swapping
 * the firmware) and applies them only on Commit. Init loads the package's parts, records their
 * original order by unique id, and marks each one Unchanged in _PackageAction. Add, Remove, the
 * move methods and Revert keep that status map in step with _SettingPartList. Removed parts that
 * came from the package are kept in _DeletedPartList, so Revert can restore them and Commit can
 * delete them. Firmware is tracked as a path that is compared with the original. Commit writes
 * settings first, then firmware, saves through SettingsPackageIo and reloads with Init.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Resources;
using System.Xml.Linq;

using EvlaLinConfigurator.Library.Export;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Library.Properties;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;

using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.DFU;
using ZenteVel.FileAccess;
using ZenteVel.IntelHex;
using ZenteVel.Logging;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using ZenteVel.Versioning;

namespace EvlaLinConfigurator.Library.SettingsFile
{
    public class PackageEdit
    {
        enum PartStatus
        {
            Modified,
            Added,
            Deleted,
            Unchanged
        }

        private SettingsPackageIo _PackIo;
        /// <summary>
        /// Unique ids in package order as loaded; Revert rebuilds from them and IsSettingsChanged
        /// compares their count.
        /// </summary>
        private String[] _OriginalSettingPartOrder;
        private List<SettingsPart> _SettingPartList;
        /// <summary>
        /// Null until the first Remove; once created, IsSettingsChanged reports a change even if it
        /// is empty.
        /// </summary>
        private List<SettingsPart> _DeletedPartList;
        /// <summary>
        /// Keyed by SettingsPart.UniqueId; holds an entry for every part in _SettingPartList.
        /// </summary>
        private Dictionary<String, PartStatus> _PackageAction;
        // Firmware
        private String _OriginalFirmwareUrl;
        private String _FirmwareUrl;
        /// <summary>
        /// Built by AddFirmwarePart and passed to SaveFirmware on commit.
        /// </summary>
        private String _FirmwareVidPidRelStr; // vid.pid dfu file format

        public PackageEdit(SettingsPackageIo packio)
        {
            _PackIo = packio;
            Init();
        }

        public List<SettingsPart> SettingsParts
        {
            get
            {
                return _SettingPartList;
            }
        }
        public String FirmwareUrl
        {
            get
            {
                return _FirmwareUrl;
            }
        }

        /// <summary>
        /// Returns false when the file is missing or when ConfigSource has no config for the
        /// package's main settings key.
        /// </summary>
        public bool ConfigurationSupported(String Url)
        {
            if (!File.Exists(Url))
            {
                // not exists
                return false;
            }
            ConfigXmlInfo Info = (ConfigXmlInfo)_PackIo.GetMainSettings().GetInfo;
            if (ConfigSource.GetConfig(Info.Key) == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns 0 when a device of the main config recognizes the DFU file, 1 when the file is
        /// missing, and 2 when no device matches.
        /// </summary>
        public int AddFirmwarePart(String Url)
        {
            if (!File.Exists(Url))
            {
                // not exists
                return 1;
            }
            ConfigXmlInfo MainInfo = ConfigSource.GetConfig(((ConfigXmlInfo)_PackIo.GetMainSettings().GetInfo).Key).ConfigInfo; // this instance is per-use - shared
            bool Supported = false;
            String[] Keys = new String[MainInfo.DeviceKeys.Count];
            MainInfo.DeviceKeys.CopyTo(Keys, 0);
            foreach(String Key in Keys)
            {
                DeviceManifestDef DevManDef = ConfigManifestMng.Get().GetDevice(Key);
                // The DFU file is reopened for each device key; the first key whose manifest
                // contains the file's VID and PID wins.
                using (DfuFile File = DfuUtil.OpenDfu(Url))
                {
                    if (File != null && DevManDef.Contains(File.VID, File.PID))
                    {
                        // file is good someone knows this vidpid
                        Supported = true;
                        // Four-digit uppercase hex, so VID 0x1234 and PID 0xABCD give
                        // "R_1234_ABCD_1".
                        _FirmwareVidPidRelStr = "R_" + File.VID.ToString("X4", CultureInfo.InvariantCulture) + "_" + File.PID.ToString("X4", CultureInfo.InvariantCulture) + "_1";
                        _FirmwareUrl = Url;
                        break;
                    }
                }
                    
            }
            if (!Supported)
            {
                // no device match
                return 2;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Only clears the pending path; CommitFirmware removes the firmware from the package when
        /// the original path was set.
        /// </summary>
        public void RemoveFirmwarePart()
        {
            // remove firmware if exists
            _FirmwareUrl = null;
        }
        /// <summary>
        /// Precondition: part is not last, or index + 1 is out of range. Both parts swap positions
        /// and are marked Modified, e.g. [A,B,C] with A gives [B,A,C].
        /// </summary>
        public void DownOne(SettingsPart part)
        {
            int index = _SettingPartList.IndexOf(part);
            ChangeStatusToModify(_SettingPartList[index]);
            ChangeStatusToModify(_SettingPartList[index + 1]);
            _SettingPartList.Remove(part);
            _SettingPartList.Insert(index + 1, part);
        }

        /// <summary>
        /// Precondition: part is not first, since index - 1 must be valid; it mirrors DownOne.
        /// </summary>
        public void UpOne(SettingsPart part)
        {
            int index = _SettingPartList.IndexOf(part);
            ChangeStatusToModify(_SettingPartList[index]);
            ChangeStatusToModify(_SettingPartList[index - 1]);
            _SettingPartList.Remove(part);
            _SettingPartList.Insert(index - 1, part);
        }

        /// <summary>
        /// Returns 0 when added, 1 when the file is not a .settings file, and 2 when it is the
        /// package itself or is already present.
        /// </summary>
        public int Add(String Uri)
        {
            if(_PackIo.Uri != null && _PackIo.Uri == Uri)
            {
                return 2;
            }
            if(!Uri.EndsWith(".settings"))
            {
                return 1;
            }
            if(!SettingsPackageIo.IsSettingsFile(Uri))
            {
                return 1;
            }
            SettingsPart Part = new SettingsPart(Uri, null);
            if(_PackageAction.ContainsKey(Part.UniqueId))
            {
                return 2;
            }
            // Also rejects a file whose part name would map to the key of an existing package
            // part.
            if(_PackageAction.ContainsKey(_PackIo.CreateSettingsPartUrl(Part.PartName)))
            {
                return 2;
            }
            _SettingPartList.Add(Part);
            _PackageAction.Add(Part.UniqueId, PartStatus.Added);
            return 0;
        }

        public void Remove(SettingsPart part)
        {
            if(_DeletedPartList == null)
            {
                _DeletedPartList = new List<SettingsPart>(1);
            }
            // work to end
            int index = _SettingPartList.IndexOf(part);
            // The removed part and every later part change position, so each is marked Modified.
            for (int i = index; i < _SettingPartList.Count; i++)
            {
                ChangeStatusToModify(_SettingPartList[i]);
            }
            // A part added since Init was never in the package, so it is simply dropped; any other
            // part is kept for deletion on commit.
            if (_PackageAction[part.UniqueId] != PartStatus.Added)
            {
                // must be remove, it is not temp, factory perms
                _DeletedPartList.Add(part);
            }
            _PackageAction.Remove(part.UniqueId);
            _SettingPartList.Remove(part);
        }

        /// <summary>
        /// Parts added since Init are not in the original order, so they are discarded; removed
        /// parts are taken back from _DeletedPartList.
        /// </summary>
        public void Revert()
        {
            List<SettingsPart> NewOrder = new List<SettingsPart>(_OriginalSettingPartOrder.Count());
            foreach (String Id in _OriginalSettingPartOrder)
            {
                SettingsPart Part = SettingsPart.FindById(Id, _SettingPartList);
                if (Part == null)
                {
                    Part = SettingsPart.FindById(Id, _DeletedPartList);
                }
                NewOrder.Add(Part);
            }
            _SettingPartList = NewOrder;
            _DeletedPartList = null;
            _PackageAction.Clear();
            foreach (SettingsPart Part in _SettingPartList)
            {
                _PackageAction[Part.UniqueId] = PartStatus.Unchanged;
            }
            _FirmwareUrl = _OriginalFirmwareUrl;
        }

        public bool IsFirst(SettingsPart part)
        {
            if (part == _SettingPartList[0])
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks index 1 because the first entry is treated as Main; the count guard stops an
        /// out-of-range access on a one-part list.
        /// </summary>
        public bool IsSecond(SettingsPart part)
        {
            // bypass Main
            if (_SettingPartList.Count > 1 && part == _SettingPartList[1])
            {
                return true;
            }
            return false;
        }

        public bool IsLast(SettingsPart part)
        {
            if (part == _SettingPartList[_SettingPartList.Count - 1])
            {
                return true;
            }
            return false;
        }

        public bool IsChanged()
        {
            if (IsSettingsChanged() || IsFirmwareChanged())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Init runs after saving, so the original order, statuses and firmware path then describe
        /// the saved package.
        /// </summary>
        public void Commit()
        {
            if(IsSettingsChanged())
            {
                CommitSettings();
            }
            if(IsFirmwareChanged())
            {
                CommitFirmware();
            }
            _PackIo.SaveToFile();
            Init();
        }

        private void CommitFirmware()
        {
            // If the path is new, the file is loaded and saved under its file name with the
            // VID/PID relationship string; if it is null, the firmware is removed.
            if(_OriginalFirmwareUrl != _FirmwareUrl)
            {
                // hash changed
                if(_FirmwareUrl != null)
                {
                    // new or replace
                    FileInfo FileInfoObj = new FileInfo(_FirmwareUrl);
                    FileIO Source = new FileIO(_FirmwareUrl);
                    _PackIo.SaveFirmware(FileInfoObj.Name, Source.Load(), _FirmwareVidPidRelStr);
                }
                else
                {
                    // remove options
                    _PackIo.RemoveFirmware();
                }
            }
        }

        private void CommitSettings()
        {
            // Deletions run before additions and before the relationship chain is rebuilt from the
            // current list.
            if(_DeletedPartList != null && _DeletedPartList.Count > 0)
            {
                _PackIo.DeleteSettingsPartsOc(_DeletedPartList);
            }
            List<SettingsPart> AddedParts = new List<SettingsPart>();
            foreach(SettingsPart NewPart in _SettingPartList)
            {
                if (_PackageAction[NewPart.UniqueId] == PartStatus.Added)
                {
                    AddedParts.Add(NewPart);
                }
            }
            foreach(SettingsPart Part in AddedParts)
            {
                _PackIo.AddSettingsPartOc(Part, Part.GetPartStream());
            }
            // Receives the full list in its current order; it is the only step here that sees
            // moves, since moved parts are not rewritten.
            _PackIo.AddSettingRelationshipChainsOc(_SettingPartList);
        }

        private bool IsSettingsChanged()
        {
            if(_DeletedPartList != null)
            {
                return true;
            }
            // A count difference catches additions and removals; the status loop below catches
            // moves.
            if(_OriginalSettingPartOrder.Count() != _SettingPartList.Count())
            {
                return true;
            }
            // find changed
            foreach (SettingsPart Part in _SettingPartList)
            {
                if(_PackageAction[Part.UniqueId] != PartStatus.Unchanged)
                {
                    return true;
                }
            }
            return false;
        }

        private bool IsFirmwareChanged()
        {
            if(_OriginalFirmwareUrl != _FirmwareUrl)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads parts and firmware info from the package and resets all pending state. When no
        /// valid firmware is found the firmware fields are cleared.
        /// </summary>
        private void Init()
        {
            _SettingPartList = _PackIo.GetAllSettingsPartsInPackOc();
            _DeletedPartList = null;
            _OriginalSettingPartOrder = new String[_SettingPartList.Count];
            // orginal order
            for (int i = 0; i < _OriginalSettingPartOrder.Length; i++)
            {
                _OriginalSettingPartOrder[i] = _SettingPartList[i].UniqueId;
            }
            _PackageAction = new Dictionary<String, PartStatus>(_SettingPartList.Count());
            foreach (SettingsPart Part in _SettingPartList)
            {
                _PackageAction.Add(Part.UniqueId, PartStatus.Unchanged);
            }
            // firmware version
            PackFirmwareInfo FwInfo = _PackIo.GetFirmwareInfo();
            // The original is the firmware's part URI, so any local path chosen by AddFirmwarePart
            // differs from it and counts as a change.
            _OriginalFirmwareUrl = FwInfo._IsValid ? FwInfo._PartUri : null;
            _FirmwareUrl = _OriginalFirmwareUrl;
        }

        /// <summary>
        /// Only Unchanged parts are promoted; an Added part stays Added, so CommitSettings still
        /// inserts it.
        /// </summary>
        private void ChangeStatusToModify(SettingsPart part)
        {
            if (_PackageAction[part.UniqueId] == PartStatus.Unchanged)
            {
                _PackageAction[part.UniqueId] = PartStatus.Modified;
            }
        }
    }
}
