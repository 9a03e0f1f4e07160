/*
 * Serializes the search contents held by a PropParent into an XML Properties document in a fixed
 * namespace, returned as an in-memory stream.
 */
using System.IO;
using System.Xml.Linq;

namespace EvlaLinConfigurator.Library.Properties
{
    public class PropConverter
    {
        private PropParent _PropertyParent;
        public PropConverter(PropParent Properties)
        {
            _PropertyParent = Properties;
        }
        public MemoryStream SerializePropSettings()
        {
            XNamespace PropNs = "http://schemas.pririlio.ca/controllerSettings/2016/properties";
            XElement XmlOutput = new XElement(PropNs + "Properties", new XElement(PropNs + "SearchContents", _PropertyParent.ConfiguratorProperties.SearchContents));

            MemoryStream stream = new MemoryStream();
            XmlOutput.Save(stream);
            // Rewound so the caller reads the document from its start; the caller owns the
            // returned stream.
            stream.Position = 0;
            return stream;
        }
    }
}
