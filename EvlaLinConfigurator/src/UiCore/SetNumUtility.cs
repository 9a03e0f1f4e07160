using System;
using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Number setting source with the optional checkbox that writes a special raw value instead of
    /// the number (ShowCheckbox, CheckboxTextKey, CheckboxDefault, CheckboxValue).
    /// </summary>
    public class SetNumUtility : SetNumUtilityBase
    {
        public SetNumUtility(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        public bool ShowCheckbox()
        {
            return string.Equals(GetDisplayAttribute("ShowCheckbox"), "True", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Culture key of the checkbox text, or null.
        /// </summary>
        public string GetChkTextKey()
        {
            return GetDisplayAttribute("CheckboxTextKey");
        }

        public bool GetDefaultIsChecked()
        {
            return string.Equals(GetDisplayAttribute("CheckboxDefault"), "True", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Raw integer (invariant text) written while checked, or null when the checkbox writes
        /// nothing of its own.
        /// </summary>
        public string GetCheckboxCheckedValue()
        {
            return GetDisplayAttribute("CheckboxValue");
        }
    }
}
