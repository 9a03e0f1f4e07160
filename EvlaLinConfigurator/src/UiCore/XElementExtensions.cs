using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore
{
    public static class XElementExtensions
    {
        /// <summary>
        /// The attribute's value, or null when the element or the attribute is missing.
        /// </summary>
        public static string GetAttribute(this XElement Element, string Name)
        {
            return ConfigSource.GetAttribute(Element, Name);
        }
    }
}
