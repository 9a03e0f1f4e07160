/*
 * A configuration element that yields a setting only when the host's instance id appears in its
 * Index mask. On a match, it looks up the config set registered for its first child element's name
 * and builds that child's setting. Utility calls are forwarded to the set found by the most recent
 * match, and return null before any match.
 */
using System.Linq;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Memory;
namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public class IndexIfCond : ConfigSet
    {
        private ConfigSet _ChildSet = null;
        
        public IndexIfCond() : base(null, null)
        {
            Setting = GetSetting;
            Utility = (x, idsrc, iksrc, itsrc, ui) =>
            {
                if (_ChildSet == null) { return null; }
                return _ChildSet.Utility(x, idsrc, iksrc, itsrc, ui);
            };
        }
        
        private ConfigUiItem GetSetting(string Name, string Key, XElement Element, int HostInstId)
        {
            if (Element == null) { throw new System.ArgumentNullException("Element"); }
            
            ConfigUiItem Setting = null;
            
            BitStream Mask = new BitStream(ConfigSource.GetAttribute(Element, "Index"));
            byte[] All = Mask.PeekAll();
            // Ids at or below NoInstanceId never match. Others are compared as bytes, so id 3
            // matches a mask byte of 3, and id 259 also becomes 3 after the cast.
            if ((HostInstId > ConfigUiHost.NoInstanceId) && (All.Contains((byte)HostInstId)))
            {
                // Only the first child element is used, and First throws when the element has no
                // children.
                XElement Child = Element.Elements().First();
                string ChildKey = null;
                var KeyAttr = Child.Attribute("Key");
                if (KeyAttr != null) { ChildKey = KeyAttr.Value; }
                string ChildName = Child.Name.LocalName;
                _ChildSet = ConfigSetDic.GetConfSetInitMethods(ChildName);
                Setting = _ChildSet.Setting(ChildName, ChildKey, Child, HostInstId);
            }
            return Setting;
        }
    }
}
