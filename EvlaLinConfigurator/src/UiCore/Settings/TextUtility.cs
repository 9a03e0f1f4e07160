using System;
using System.Globalization;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings.Text;

namespace EvlaLinConfigurator.UiCore.Settings
{
    /// <summary>
    /// Source of a text setting: its longest length (MaxLength attribute) and default text
    /// (Default attribute).
    /// </summary>
    public class TextUtility : SettingsSource, ISettingTextUtil, ITextCharMaxWidth
    {
        private TextUtility(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        public static ISettingSourceCommon Create(string Key, ISettingDisplaySource DataSource)
        {
            return new TextUtility(Key, DataSource);
        }

        private string GetDisplayAttribute(string Name)
        {
            return ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), Name);
        }

        public ITextCharMaxWidth GetTextLen()
        {
            // The source itself does the length cutting, using the same MaxLength attribute.
            return this;
        }

        public string GetDefaultEnabledSel()
        {
            // A missing Default attribute gives empty text.
            return GetDisplayAttribute("Default") ?? string.Empty;
        }

        /// <summary>
        /// The longest text in characters; 0 when the display gives none (no limit).
        /// </summary>
        public int GetMaxLength()
        {
            string MaxLength = GetDisplayAttribute("MaxLength");
            // The invariant culture keeps parsing independent of the user's locale. A value that
            // is not an integer throws FormatException.
            return (MaxLength == null) ? 0 : Convert.ToInt32(MaxLength, CultureInfo.InvariantCulture);
        }

        public string Truncate(string Chars)
        {
            int MaxLength = GetMaxLength();
            // Null, no limit (0 or less), and short enough text are returned unchanged. For
            // example, MaxLength 4 turns "ABCDEF" into "ABCD".
            if ((Chars == null) || (MaxLength <= 0) || (Chars.Length <= MaxLength))
            {
                return Chars;
            }
            return Chars.Substring(0, MaxLength);
        }
    }
}
