/*
 * Supplies a fixed set of en-US user names for shell UI keys from an in-memory dictionary, with no
 * XML behind it. Only GetUserName and GetUserNames return text; long names, tooltips and the
 * memory map user name are always null, and the culture info names en-US with no memory map key or
 * version.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Culture;
using ZenteVel.Package.Culture;

namespace EvlaLinConfigurator.UiCore.Culture
{
    /// <summary>Shell culture that is stored in code (en-us, no dialects)</summary>
    public class ShellCultureSrcEnUs : ICultureSource
    {
        /// <summary>
        /// Keys use the dictionary's default comparer, so lookups are exact and case-sensitive;
        /// entries containing {0} are format strings whose placeholder the caller fills in.
        /// </summary>
        private readonly Dictionary<string, string> _cultureMap = new()
        {
            // window title information
            { "com.ralsanix.evlalin.shell.gui.MainWindowName", "EvlaLin Configuration Software" },
            { "com.ralsanix.evlalin.shell.gui.BetaPreReleaseSuffix", "Beta" },
            { "com.ralsanix.evlalin.shell.gui.PreviewPreReleaseSuffix", "Preview" },
            { "com.ralsanix.evlalin.shell.gui.ReleaseCandidatePreReleaseSuffix", "Release Candidate" },
            // about window information
            { "com.ralsanix.evlalin.shell.gui.AboutVersionPreamble", "Configurator Version:" },

            { "com.ralsanix.evlalin.shell.gui.DefaultFileName", "Pririlio" },
            { "com.ralsanix.evlalin.shell.gui.FileFilterSettingsName", "Pririlio Setting File" },
            { "com.ralsanix.evlalin.shell.gui.FileFilterImageName", "Pririlio Image File" },
            { "com.ralsanix.evlalin.shell.gui.FileFilterAllName", "All Files" },

            { "com.ralsanix.evlalin.shell.gui.DeviceFirmwareNotSupportedPre", "Firmware not supported. You may need to download a newer version of EvlaLin at " },
            { "com.ralsanix.evlalin.shell.gui.DeviceFirmwareNotSupportedLink", "https://www.vendor.example/products/evlalin/" },
            { "com.ralsanix.evlalin.shell.gui.DeviceFirmwareNotSupportedLinkDisplay", "www.vendor.example" },
            { "com.ralsanix.evlalin.shell.gui.DeviceFirmwareNotSupportedPost", "." },

            { "com.ralsanix.evlalin.shell.settingNumber.OutOfRangeLowError", "The value is below the valid range. Will be set to {0}." },
            { "com.ralsanix.evlalin.shell.settingNumber.OutOfRangeHighError", "The value is above the valid range. Will be set to {0}." },
            { "com.ralsanix.evlalin.shell.settingNumber.NotOnIntervalWarn", "The value is within the valid range but does not lie on a valid interval. Will be set to the closest value {0}." },
            { "com.ralsanix.evlalin.shell.settingNumber.NotANumber", "Not a valid number.  Will be set to {0}." },
        };

        #region ICultureSource Members

        /// <summary>Method that returns culture info on this culture</summary>
        /// <returns>returns the cultureInfo object</returns>
        public CultureXmlInfo GetCultureInfo()
        {
            // No memory map key or version applies to a culture kept in code, so both are null.
            return new CultureXmlInfo("en-US", null, null);
        }

        /// <summary>
        /// No long names are stored, so every key yields null.
        /// </summary>
        public string GetLongName(string key)
        {
            return null;
        }

        public string GetMemMapUserName()
        {
            return null;
        }

        /// <summary>
        /// Tooltips are not stored either; every key yields null.
        /// </summary>
        public string GetToolTipHelp(string key)
        {
            return null;
        }

        public string GetUserName(string key)
        {
            string? ret = null;
            // The null check is required because Dictionary.TryGetValue throws on a null key; here
            // a null or unknown key just yields null.
            if (key != null)
            {
                if (_cultureMap.TryGetValue(key, out string v))
                {
                    ret = v;
                }
            }
            return ret;
        }

        public string[] GetUserNames(string[] keys)
        {
            // A null or empty input gives an empty array rather than null; otherwise the result
            // has one entry per key, e.g. the window title key and an unknown key give the title
            // text and null.
            string[] ret = Array.Empty<string>();
            if ((keys != null) && (keys.Length != 0))
            {
                ret = new string[keys.Length];
                int i = 0;
                foreach (string s in keys)
                {
                    ret[i] = GetUserName(s);
                    ++i;
                }
            }
            return ret;
        }

        #endregion
    }
}
