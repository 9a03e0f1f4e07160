/*
 * Supplies the post-init event register names, the event register names for a key, and the trigger
 * group XML elements for a key.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public interface ISettingTriggerGroupSource
    {
        IList<string> GetPostInitEventRegisters();
        List<string> GetEventRegisters(string Key);
        List<XElement> GetAllTriggerGroups(string Key);
    }
}
