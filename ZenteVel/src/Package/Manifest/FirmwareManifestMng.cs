/*
 * Holds the firmware definitions from all packages and searches them for a device and firmware
 * type. Each candidate's own install rules for the requested level decide whether it matches, and
 * both matches and rule errors are returned with an error flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.Package.Manifest
{
    /// <summary>
    /// Pairs a found firmware definition with whether its rule check ended in an error, so callers
    /// can tell real matches from flagged ones.
    /// </summary>
    public class FwManifestFindRetVal
    {
        private readonly FwManifestDef _FwManifestDef;
        private readonly bool _IsError;

        public FwManifestFindRetVal(FwManifestDef FwDef, bool IsError)
        {
            this._FwManifestDef = FwDef;
            this._IsError = IsError;
        }

        public FwManifestDef FwManifestDef => _FwManifestDef;
        public bool IsError => _IsError;
    }

    public class FwManifestMng
    {
        private readonly List<FwManifestDef> _FirmwareDefs = new List<FwManifestDef>();
        public List<FwManifestDef> Definitions => _FirmwareDefs;

        /// <summary>
        /// No duplicate or version check is made, unlike the config manager's keyed lists, so every
        /// added firmware definition stays searchable.
        /// </summary>
        public void Add(FwManifestDef FwDef)
        {
            _FirmwareDefs.Add(FwDef);
        }
        

        /// <summary>
        /// A definition must list the device key and have the requested firmware type before its
        /// rules are checked. It is returned when a rule matched or when the check was flagged as
        /// an error, so one definition with no rules comes back with IsError true. With no hits the
        /// list is empty, never null.
        /// </summary>
        public List<FwManifestFindRetVal> Find(FwType SeachFwType, string SearchDeviceKey, InstallType SearchLevel, DeviceFwSpecs Specs)
        {
            if (SearchDeviceKey == null)
            {
                throw new ArgumentNullException(nameof(SearchDeviceKey));
            }

            if (Specs == null)
            {
                throw new ArgumentNullException(nameof(Specs));
            }

            var foundFwList = new List<FwManifestFindRetVal>();

            foreach (var fwDef in this.Definitions)
            {
                if (fwDef.DeviceKeys.Contains(SearchDeviceKey) &&
                    fwDef.FirmwareType == SeachFwType)
                {
                    // does it meet conditions
                    var comparison = fwDef.Find(SearchLevel, Specs);
                    if (comparison.Value == true || comparison.IsError == true)
                    {
                        foundFwList.Add(new FwManifestFindRetVal(fwDef, comparison.IsError));
                    }
                }
            }

            return foundFwList;
        }
    }
}
