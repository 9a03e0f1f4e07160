/*
 * Supplies the display XML element for a setting, looked up by key and index.
 */
using System;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public interface ISettingDisplaySource
    {
        XElement GetDisplayXml(string Key, string Index);
    }
}
