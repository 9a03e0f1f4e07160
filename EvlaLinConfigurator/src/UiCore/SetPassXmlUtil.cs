using EvlaLinConfigurator.UiCore.Settings;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Source of the controller password (SettingMenuHooks/ControllerPassword): names the number
    /// setting whose value is the front-panel password, by the PasswordSettingKey attribute of the
    /// password key's display.
    /// </summary>
    public class SetPassXmlUtil : SettingsSource
    {
        public SetPassXmlUtil(string Key, ConfigSource ConfigSrc)
            : base(Key, ConfigSrc)
        {
        }

        public string GetFrontPanelPasswordSetting()
        {
            return ConfigSource.GetAttribute(Source.GetDisplayXml(Key, DisplayIndex), "PasswordSettingKey");
        }
    }
}
