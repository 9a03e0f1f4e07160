using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.ConfigSettings.Settings.TextVisual;

namespace EvlaLinConfigurator.UiCore.Settings
{
    /// <summary>
    /// Source of a text visual: the culture key of the text it shows (DescriptionKey attribute).
    /// </summary>
    public class SettingTextUtility : SettingsSource, ITextVisualSetUtil
    {
        public SettingTextUtility(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }

        public string DescriptionKey()
        {
            return ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "DescriptionKey");
        }
    }
}
