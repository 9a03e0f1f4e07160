/*
 * Supplies the XML element for a setting, looked up by its key.
 */
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public interface ISettingKeySource
    {
        XElement GetKeyXml(string Key);
    }
}
