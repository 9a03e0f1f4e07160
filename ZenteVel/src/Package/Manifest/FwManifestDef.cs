using System;
using System.Collections.Generic;

using ZenteVel.FileAccess.Package;

namespace ZenteVel.Package.Manifest
{
    /// <summary>
    /// Manifest entry for one firmware image, with the devices it fits and the rules that decide
    /// when it is offered.
    /// </summary>
    public class FwManifestDef : ManifestBase
    {
        public FwManifestDef()
            : base()
        {
        }

        private List<string> _DeviceKeys = new List<string>();
        public string Key { get; set; }
        public List<string> DeviceKeys { get => _DeviceKeys; set => _DeviceKeys = value; }
        private readonly List<InstallReq> _InstallTips = new List<InstallReq>();

        private IManifestPackageEntryRead _File;

        public FwType FirmwareType { get; set; }
        public List<InstallReq> InstallTips { get => _InstallTips; }
        public IManifestPackageEntryRead DfuFile { get => _File; }

        public void AddInstallTip(InstallReq InstallTip)
        {
            this.InstallTips.Add(InstallTip);
        }

        public void AddFileAccess(IManifestPackageEntryRead Access)
        {
            this._File = Access;
        }

        /// <summary>
        /// Checks the rules in order and stops at the first one of the requested level that
        /// matches.
        /// </summary>
        public FwInstallCompareRetVal Find(InstallType Level, DeviceFwSpecs Specs)
        {
            if (Specs == null)
            {
                throw new ArgumentNullException(nameof(Specs));
            }

            // With no rules, the result is no match and flagged as an error. Rules of other levels
            // only give no match.
            var retVal = new FwInstallCompareRetVal(false, this.InstallTips.Count == 0);
            foreach(var req in this.InstallTips)
            {
                // With no matching rule, the result of the last rule checked of the requested level
                // is returned.
                if (req.Type != Level)
                {
                    continue;
                }

                retVal = req.Comparer.Compare(Specs);
                if (retVal.Value == true)
                {
                    break;
                }
            }

            return retVal;
        }
    }
}
