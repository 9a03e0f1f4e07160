/*
 * Visitor callbacks for walking configuration XML. They give start and end hooks for the whole
 * walk and for each group, and Visit for each item, passing name, key and element.
 */
using ZenteVel.ConfigMng;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public interface IVistConfigSource
    {
        void VisitStarted(ConfigXmlInfo ConfigInfo, ISettingDisplaySource DisplaySource,
                          ISettingKeySource KeySource, ISettingSenderTableSource SenderTableSource);
        bool GroupStarted(string Name, string Key, XElement Element);
        void Visit(string Name, string Key, XElement Element);
        void GroupEnded(string Name, string Key, XElement Element);
        void VisitEnded();
    }
}
