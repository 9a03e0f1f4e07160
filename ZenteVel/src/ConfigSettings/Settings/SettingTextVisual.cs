/*
 * Shows a text-only setting whose Description is looked up through the host's UI culture, using a
 * key that the setting source provides; Init only forwards to the base class.
 */
using ZenteVel.ConfigSettings.Settings.TextVisual;
using ZenteVel.ConfigMng;

namespace ZenteVel.ConfigSettings.Settings
{
    public class SettingTextVisual : ConfigUiItem, ISettingInit
    {
        #region "Private Properties"

        private ITextVisualSetUtil SetSrc
        {
            get
            {
                // Throws InvalidCastException if the source is not an ITextVisualSetUtil.
                return (ITextVisualSetUtil)_SetSrc;
            }
        }

        #endregion

        #region "Properties"

        public string Description
        {
            get
            {
                return this._Host.UiCulture.CultureSource.GetUserName(
                    SetSrc.DescriptionKey());
            }
        }

        #endregion

        #region "Methods"

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon SettingsSource)
        {
            base.Init(Host, Parent, SettingsSource);
        }

        #endregion
    }
}
