/*
 * Supplies every sender element as a list of XML elements.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public interface ISettingSenderTableSource
    {
        List<XElement> GetAllSenderElements();
    }
}
