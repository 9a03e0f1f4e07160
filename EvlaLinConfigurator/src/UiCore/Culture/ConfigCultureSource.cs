using System;
using System.Linq;
using ZenteVel.Culture;
using ZenteVel.Package.Culture;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.Variables;

namespace EvlaLinConfigurator.UiCore.Culture
{
    /// <summary>
    /// Class that is used to pull cultureInfo from the ConfigManifests for culture updates.
    /// </summary>
    public class ConfigCultureSource : CultureSource
    {
        /// <summary>
        /// Identity values are supplied by the caller rather than read from the XML, except Type
        /// and Rank.
        /// </summary>
        private readonly string _memMapKey;
        private readonly string _type;
        private readonly string _version;
        private readonly int? _rank;

        /// <summary>culture source ctor</summary>
        /// <param name="initXml">xElement that contains the relevent culture info from the broken out
        /// cache file.
        /// </param>
        public ConfigCultureSource(string memMapKey, string version, XElement cultureXml) :
            base(cultureXml)
        {
            _memMapKey = memMapKey;
            // A missing Type attribute throws here when the source is built.
            _type = cultureXml.Attribute("Type")!.Value;
            _version = version;

            string? attribute = cultureXml.Attribute("Rank")?.Value;
            // Rank must parse as a byte (0-255) with invariant culture, or Convert.ToByte throws.
            // A missing Rank leaves the rank null.
            _rank = (attribute == null) ? null : (int)Convert.ToByte(
                attribute, System.Globalization.CultureInfo.InvariantCulture);
        }

        #region ICultureSource Members

        public override CultureXmlInfo GetCultureInfo()
        {
            return new CultureXmlInfo(_type, _memMapKey, _version, _rank);
        }

        #endregion
    }
}
