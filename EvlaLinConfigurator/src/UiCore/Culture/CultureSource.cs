using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore.Variables;
using ZenteVel.Culture;
using ZenteVel.Package.Culture;

namespace EvlaLinConfigurator.UiCore.Culture
{
    /// <summary>Class that is used to access cultureXml file.</summary>
    public class CultureSource : ICultureSource
    {
        // xml that repesents info on the culture source
        private readonly XElement _cultureXml;

        /// <summary>culture source ctor</summary>
        /// <param name="initXml">xElement that contains the relevent culture info</param>
        public CultureSource(XElement cultureXml)
        {
            _cultureXml =
                cultureXml ?? throw new ArgumentNullException(nameof(cultureXml));
        }

        /// <summary>
        /// method that returns the user friendly name that matches the passed cultureKey
        /// </summary>
        /// <param name="cultureKey">Culture!KeyName!InstanceId</param>
        /// <returns>User friendly name or null of the key isnt found</returns>
        public string GetUserName(string key)
        {
            // Null keys, unknown keys and keys without a Name element all give null rather than
            // throwing.
            if (key == null)
            {
                return null;
            }

            XElement? cultureKeyXml = GetCultureKeyXml(key);
            if (cultureKeyXml == null)
            {
                return null;
            }

            XElement? nameXml = cultureKeyXml.Element("Name");
            if (nameXml == null)
            {
                return null;
            }
            return ConfigSource.GetAttribute(nameXml, "value");
        }


        /// <summary>Method that gets an array of user names that match the passed
        /// cultureKeys</summary>
        /// <param name="cultureKey">An array of cultureKeys</param>
        /// <returns>the matching user names if found. Else null</returns>
        public string[] GetUserNames(string[] keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException(nameof(keys));
            }

            // The result has one entry per key, in order, with null for each key not found.
            var ret = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                ret[i] = GetUserName(keys[i]);
            }
            return ret;
        }

        /// <summary>
        /// Gets the long name that matches the passed cultureKey
        /// </summary>
        /// <param name="cultureKey">Culture!KeyName!InstanceId</param>
        /// <returns>Long name or null if not found</returns>
        public string GetLongName(string key)
        {
            if (key == null)
            {
                return null;
            }

            XElement? cultureKeyXml = GetCultureKeyXml(key);
            if (cultureKeyXml == null)
            {
                return null;
            }
            XElement? nameXml = cultureKeyXml.Element("Name");
            if (nameXml == null)
            {
                return null;
            }
            // Same lookup as GetUserName, but reads the LongValue attribute.
            return ConfigSource.GetAttribute(nameXml, "LongValue");
        }

        /// <summary>Returns culture version info.</summary>
        public virtual CultureXmlInfo GetCultureInfo()
        {
            // Rank must fit in a byte. Type and Version are required; a missing one throws
            // NullReferenceException.
            string rank = _cultureXml.Attribute("Rank")?.Value;
            int? r = (rank == null) ?
                null : (int)Convert.ToByte(rank, CultureInfo.InvariantCulture);
            return
                new CultureXmlInfo(
                    _cultureXml.Attribute("Type").Value,
                    _cultureXml.Attribute("MemMapKey")?.Value,
                    _cultureXml.Attribute("Version").Value,
                    r);
        }

        public string GetMemMapUserName()
        {
            XAttribute att = _cultureXml.Attribute("MemMapUserName");
            if (att == null)
            {
                return null;
            }
            else
            {
                return att.Value;
            }
        }

        /// <summary>return the tooltip info that matches the passed cultureKey</summary>
        /// <param name="cultureKey">culture key</param>
        /// <returns>tooltip info that matches the passed cultureKey</returns>
        public string GetToolTipHelp(string key)
        {
            if (key == null)
            {
                return null;
            }

            XElement? cultureKeyXml = GetCultureKeyXml(key);
            if (cultureKeyXml == null)
            {
                return null;
            }
            XElement? toolXml = cultureKeyXml.Element("ToolTip");
            // Returns the element text, not a value attribute like the name lookups.
            return (toolXml == null) ? null : toolXml.Value;
        }

        /// <summary>
        /// Checks to see if the base key of the input is valid and sets the user friendly name appropriate.
        /// Name can change with instant ID.
        /// </summary>
        public XElement GetCultureKeyXml(string key)
        {
            if (key == null)
            {
                return null;
            }

            // Keys carry an instance suffix ("Culture!KeyName!InstanceId"). Only the base key is
            // matched, and the instance id is then put into the found element's text.
            string baseKey = InstanceXml.GetBaseKey(key);

            // The match is ordinal and case-sensitive. A Key element without a value attribute
            // throws.
            var xkeys = (from cultureKey in _cultureXml.Descendants("Keys").Descendants("Key")
                         where cultureKey.Attribute("value")!.Value.Equals(baseKey, StringComparison.Ordinal)
                         select cultureKey).ToList<XElement>();
            if (xkeys.Count == 0)
            {
                return null;
            }

            // When several Key elements match, only the first is used.
            return InstanceXml.ReplaceText(InstanceXml.GetInstanceIdOfKey(key), xkeys.First());
        }
    }
}
