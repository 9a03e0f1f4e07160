/*
 * Answers two menu questions from an optional settings-hooks XML element. With no element, the
 * answers are always null for the password key and false for the factory-defaults command.
 */
using System.Xml.Linq;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.GUI;

namespace EvlaLinConfigurator.UiCore.ConfigMng.Abilities
{
    public class SettingMenuHooks
    {
        private XElement _SettingMenuHooksXml;
        
        public SettingMenuHooks(XElement SettingMenuHooksElement)
        {
            _SettingMenuHooksXml = SettingMenuHooksElement;
        }
        
        /// <summary>
        /// Returns the Key attribute of the ControllerPassword child, or null when either the hooks
        /// element or that child is absent.
        /// </summary>
        public string GetPasswordKey()
        {
            if (_SettingMenuHooksXml == null) { return null; }
            
            XElement Password = _SettingMenuHooksXml.Element("ControllerPassword");
            if (Password == null) { return null; }
            return ConfigSource.GetAttribute(Password, "Key");
        }
        
        /// <summary>
        /// True only when a FactoryDefaults child exists. Its content is not read.
        /// </summary>
        public bool CreateLoadFactoryDefaultsCommand()
        {
            if (_SettingMenuHooksXml == null) { return false; }
            if (_SettingMenuHooksXml.Element("FactoryDefaults") == null) { return false; }
            return true;
        }
    }
}
