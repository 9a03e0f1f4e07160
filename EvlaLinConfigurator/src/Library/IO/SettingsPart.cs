/*
 * Describes a settings part by package path and part path, whose concatenation becomes its
 * UniqueId for lookup by FindById. Its stream comes from loading the package file and extracting
 * XML from it as a zip.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.Library.IO
{
    public class SettingsPart : BasePart
    {
        protected String _PartUrl;
        private String _PackageUrl;

        public SettingsPart(String PackageUrl, String PartUrl)
        {
            _PackageUrl = PackageUrl;
            _PartUrl = PartUrl;
            _UniqueId = _PackageUrl + PartUrl;

        }

        public String PackageUrl => _PackageUrl;

        public String PartUrl
        {
            get { return _PartUrl; }
            set { _PartUrl = value; }
        }

        public String PartName
        {
            get
            {
                var StrToUse = _PartUrl ?? _PackageUrl;
                // LastIndexOf gives -1 when there is no backslash, so the whole string is
                // returned; "a\\b.xml" gives "b.xml".
                var PartNameCharPos = StrToUse.LastIndexOf('\\');
                return StrToUse.Substring(PartNameCharPos + 1);
            }
        }

        /// <summary>
        /// Linear search where the first match wins; returns null when none matches.
        /// </summary>
        public static SettingsPart FindById(String UniqueId, List<SettingsPart> Parts)
        {
            foreach (var Part in Parts)
                if (Part.UniqueId == UniqueId)
                    return Part;
            return null;
        }


        public override MemoryStream GetPartStream()
        {
            var PartFileIo = new FileIO(_PackageUrl);
            MemoryStream PartStr;
            SettingsFactory.ExtractXmlFromZip(PartFileIo.Load(), out PartStr);
            return PartStr;
        }
    }
}
