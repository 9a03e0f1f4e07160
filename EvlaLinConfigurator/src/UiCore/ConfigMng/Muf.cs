/*
 * Collects the package locations of one component type listed in a muf XML. The type name is made
 * plural to find the section element, then every matching descendant becomes a location with its
 * FileName and URL attributes and the package path. An absent muf, an absent section or a section
 * with no items all give null rather than an empty list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.Package;
using ZenteVel.Versioning;
namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    internal static class Muf
    {
        public static List<PackageComponentLocation> GetMufXmlInfo(XElement Muf, string Type, string PackageUrl)
        {
            if (Muf == null) { return null; }
            
            // For example, Type "Device" looks for a "Devices" child.
            XElement List = Muf.Element(Type + "s");
            if (List == null) { return null; }
            
            List<PackageComponentLocation> LocList = new List<PackageComponentLocation>();
            
            // Descendants also finds items nested deeper than direct children.
            List<XElement> Items = (from S in List.Descendants(Type) select S).ToList();
            
            if (Items.Count == 0) { return null; }
            
            foreach (var Item in Items)
            {
                PackageComponentLocation Loc = new PackageComponentLocation(PackageUrl,
                                                                            ConfigSource.GetAttribute(Item, "FileName"),
                                                                            ConfigSource.GetAttribute(Item, "URL"));
                LocList.Add(Loc);
            }
            return LocList;
        }
    }
}
