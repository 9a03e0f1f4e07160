/*
 * Wraps one configuration XML tree and answers lookups about setting keys, displays, memory maps,
 * cultures, events, triggers and sender tables from it. GetConfig first looks in a static list of
 * weak references to instances already built and matches them by config key; otherwise it loads
 * the XML from the manifest stream and builds a new instance. The constructor parses the root
 * attributes into a ConfigXmlInfo, serializes the tree to a memory stream and reads that stream
 * once to index every Key element by its Key attribute. It then registers the instance in the
 * weak-reference list. Every per-key query goes through GetKeyXml, and Visit walks either the
 * group tree or the list types depth-first, reporting groups and leaves to a visitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using System.IO;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Package.Manifest;
using ZenteVel.Versioning;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.Culture;
using EvlaLinConfigurator.UiCore.Culture;
using EvlaLinConfigurator.UiCore.ConfigMng.Abilities;


namespace EvlaLinConfigurator.UiCore
{
    public class ConfigSource : IConfigSource
                                , ISettingKeySource
                                , ISettingDisplaySource
                                , ISettingTriggerGroupSource
                                , ISettingSenderTableSource
    {
        /// <summary>
        /// Root element; every lookup except the key lookup reads its child elements directly.
        /// </summary>
        private XElement _ConfigXml;
        /// <summary>
        /// Parsed once in the constructor; the ConfigInfo property returns this object, whereas
        /// GetConfigInfo() parses the attributes again on each call.
        /// </summary>
        private ConfigXmlInfo _ConfigInfo;

        #region CreateFromConfigManifest

        /// <summary>
        /// Returns null for a null key or when the manifest gives no stream. A live buffered
        /// instance is returned without touching the manifest, and a new instance registers itself,
        /// so later calls for the same key reuse it while it stays reachable.
        /// </summary>
        public static ConfigSource GetConfig(string ConfigKey)
        {
            if (ConfigKey == null)
            {
                return null;
            }
            var cfg = FindConfigInBuffer(ConfigKey);

            if (cfg != null)
            {
                return cfg;
            }

            var io = ConfigManifestMng.Get().GetConfigIo(ConfigKey);
            if (io == null)
            {
                return null;
            }

            var xml = XElement.Load(io);
            if (xml == null)
            {
                return null;
            }
            return new ConfigSource(xml);
        }

        /// <summary>
        /// Every entry is scanned and no break is taken, so if several live instances share the key
        /// the last one in the list wins. For example, with [A(key X), dead, B(key X)] it returns B
        /// and drops the dead entry.
        /// </summary>
        static public ConfigSource FindConfigInBuffer(string ConfigKey)
        {
            if (_PreLoadedConfigs.Count() == 0)
            {
                return null;
            }

            List<WeakReference> deadRefs = new List<WeakReference>();

            ConfigSource source = null;
            foreach (var reference in _PreLoadedConfigs)
            {
                if (false == reference.IsAlive)
                {
                    deadRefs.Add(reference);
                    continue;
                }
                var configSource = reference.Target as ConfigSource;
                if ((configSource != null) && (configSource.ConfigInfo.Key == ConfigKey))
                {
                    source = configSource;
                }
            }
            // Dead entries are removed only after the scan, because removing from a List during
            // its foreach throws InvalidOperationException.
            foreach (var reference in deadRefs)
            {
                _PreLoadedConfigs.Remove(reference);
            }

            return source;
        }

        /// <summary>
        /// Returns null when there is no Devices element or it has no child elements. If its
        /// children have other names, the result is an empty list.
        /// </summary>
        public static List<XElement> DevicesInConfigXml(XElement ConfigXml)
        {
            var devices = ConfigXml.Element("Devices");
            if (devices == null || (!devices.HasElements))
            {
                return null;
            }
            return devices.Elements("Device").ToList();
        }

        /// <summary>
        /// The references are weak, so registering an instance here does not keep it alive;
        /// collected entries are pruned lazily by FindConfigInBuffer.
        /// </summary>
        private static List<WeakReference> _PreLoadedConfigs = new List<WeakReference>(); // used for merged configs to access underlying configuration sources

        #endregion

        #region Common

        /// <summary>
        /// Missing attributes leave their fields null, except Rank: Convert.ToInt32(null) gives 0,
        /// and a non-numeric Rank throws FormatException. Comma lists are split without trimming,
        /// so "1.0, 1.2" yields "1.0" and " 1.2" with a leading space.
        /// </summary>
        public static ConfigXmlInfo GetConfigInfo(XElement ConfigXml)
        {
            var info = new ConfigXmlInfo();
            info.MemoryMap = GetAttribute(ConfigXml, "MemMapKey");

            var versions = GetAttribute(ConfigXml, "MemMapVersions");
            info.MemMapVersions = (versions != null) ? (FwVersion.Create(versions.Split(',').ToList())) : null;

            info.Key = GetAttribute(ConfigXml, "Key");

            var version = GetAttribute(ConfigXml, "Version");
            info.Version = (version != null)? new FwVersion(version) : null;
            info.Rank = Convert.ToInt32(GetAttribute(ConfigXml,"Rank"), new CultureInfo(string.Empty));
            info.DeviceKeys = (GetAttribute(ConfigXml, "DeviceKeys") != null) ? new List<string>(GetAttribute(ConfigXml, "DeviceKeys").Split(',')) : null;

            info.ConfigNameCultureKey = GetAttribute(ConfigXml, "NameCultureKey");
            info.ConfigVersionCultureKey = GetAttribute(ConfigXml, "VersionCultureKey");
            info.MemMapVersionCultureKeys = (GetAttribute(ConfigXml, "MemMapVersionCultureKeys") != null) ? new List<string>(GetAttribute(ConfigXml, "MemMapVersionCultureKeys").Split(',')) : null;

            return info;
        }

        /// <summary>
        /// Accepts only these six exact spellings; "TRUE" or " true" throws ArgumentException.
        /// </summary>
        public static bool StringToBool(string BoolStr)
        {
            switch (BoolStr)
            {
                case "False":
                case "false":
                case "0":
                    return false;
                case "True":
                case "true":
                case "1":
                    return true;
                default:
                    throw new ArgumentException("ConfigXML > StringToBool: argument invalid.");
            }
        }

        /// <summary>
        /// Null or empty inputs yield null instead of an exception, so callers can chain possibly
        /// missing elements, such as GetEventRegisters does with a missing Events element. An empty
        /// name would otherwise make the XName conversion throw.
        /// </summary>
        public static string GetAttribute(XElement Element, string AttributeName)
        {
            if (Element == null || AttributeName == null || AttributeName == string.Empty)
            {
                return null;
            }
            var attr = Element.Attribute(AttributeName);
            if (attr == null)
            {
                return null;
            }
            return attr.Value;
        }
        /// <summary>
        /// Holds a serialized copy of the tree; it is read only once, to build the key dictionary.
        /// </summary>
        private Stream _ConfigStream = new MemoryStream();
        /// <summary>
        /// Maps the Key attribute to its Key element. The elements come from XNode.ReadFrom over
        /// the stream copy, so they are separate nodes, and changes to _ConfigXml after
        /// construction do not show up here.
        /// </summary>
        private Dictionary<string, XElement> _KeysDictionary = new Dictionary<string, XElement>();

        public ConfigSource(XElement ConfigXml)
        {
            _ConfigXml = ConfigXml;
            _ConfigInfo = GetConfigInfo(_ConfigXml);
            _ConfigXml.Save(_ConfigStream);
            // Saving leaves the stream at its end; rewinding lets PopulateKeyDictionary read from
            // the start instead of finding nothing.
            _ConfigStream.Position = 0;
            PopulateKeyDictionary();

            // Registration comes last, so FindConfigInBuffer never sees a half-built instance with
            // no ConfigInfo.
            _PreLoadedConfigs.Add(new WeakReference(this));
        }

        #endregion

        #region IConfigSource Members

        public ZenteVel.ConfigMng.ConfigXmlInfo ConfigInfo
        {
            get { return _ConfigInfo; }
        }

        public SettingMenuHooks GetSettingMenuHooks()
        {
            // A missing SettingMenuHooks element is passed on as null.
            return new SettingMenuHooks(_ConfigXml.Element("SettingMenuHooks"));
        }

        #endregion

        #region ISettingObjectTreeSource Members

        public XElement GetSettingObjectTreeXml()
        {
            // Descendants().First() is the first child of Groups in document order. This throws
            // NullReferenceException without Groups and InvalidOperationException when Groups is
            // empty.
            return _ConfigXml.Element("Groups").Descendants().First();
        }

        #endregion

        #region ISettingDisplayListSource

        /// <summary>
        /// Each child of Displays must carry an Index attribute, or the predicate throws
        /// NullReferenceException. Matching is ordinal, so "2" matches Index="2" but not "02".
        /// </summary>
        public XElement GetDisplayXml(string Key, string Index)
        {
            XElement key = GetKeyXml(Key);
            if (key == null)
            {
                return null;
            }
            var displays = key.Element("Displays");
            if (displays == null)
            {
                return null;
            }
            var matches = displays.Elements().Where<XElement>(c => c.Attribute("Index").Value.Equals(Index, StringComparison.Ordinal)).ToList();
            if (matches.Count() > 0)
            {
                return matches.First();
            }

            return null;
        }

        #endregion

        #region ISettingListTypeSource

        /// <summary>
        /// Returns null without ListTypes, but First() still throws when ListTypes has no
        /// descendants.
        /// </summary>
        public XElement GetListTypesXml()
        {
            if (_ConfigXml.Element("ListTypes") == null)
            {
                return null;
            }
            return _ConfigXml.Element("ListTypes").Descendants().First();
        }

        #endregion

        #region ICultureSourceFactory Members

        public ZenteVel.ConfigMng.ConfigXmlInfo GetConfigInfo()
        {
            return GetConfigInfo(_ConfigXml);
        }

        public string GetConfigNameCultureKey()
        {
            return GetAttribute(_ConfigXml, "NameCultureKey");
        }
        public string GetConfigVersionCultureKey()
        {
            return GetAttribute(_ConfigXml, "VersionCultureKey");
        }
        /// <summary>
        /// Returns an empty list rather than null when the attribute is missing or empty, unlike
        /// ConfigInfo.MemMapVersionCultureKeys.
        /// </summary>
        public List<string> GetMemMapVersionCultureKeys()
        {
            var keys = new List<string>();
            var attribs = GetAttribute(_ConfigXml, "MemMapVersionCultureKeys");
            if (!string.IsNullOrEmpty(attribs))
            {
                keys = new List<string>(attribs.Split(','));
            }
            return keys;
        }

        /// <summary>
        /// The loop keeps the last Culture whose Type equals CultureId exactly. Building the source
        /// needs a Version attribute on the root, since Version.ToString() is called on it.
        /// </summary>
        public ICultureSource GetCultureSrc(string CultureId)
        {
            var cultures = _ConfigXml.Element("Cultures");
            if (cultures == null)
            {
                return null;
            }
            var cultureElements = new List<XElement>(cultures.Elements("Culture"));
            if (cultureElements.Count() == 0)
            {
                return null;
            }
            XElement ret = null;
            foreach (var culture in cultureElements)
            {
                if (GetAttribute(culture, "Type") == CultureId)
                {
                    ret = culture;
                }
            }
            if (ret != null)
            {
                var configInfo = this.GetConfigInfo();
                return new ConfigCultureSource(configInfo.MemoryMap, configInfo.Version.ToString(), ret);
            }
            return null;
        }

        #endregion

        #region Event Log

        public XElement GetEventLogXml()
        {
            return _ConfigXml.Element("EventLog");
        }
        #endregion

        #region IPLinkTableSource

        /// <summary>
        /// Returns only the direct Sender children, and an empty list when there is no
        /// SenderTables.
        /// </summary>
        public List<XElement> GetAllSenderElements()
        {
            var SenderTable = _ConfigXml.Element("SenderTables");
            if (SenderTable == null)
            {
                return new List<XElement>();
            }
            return new List<XElement>(SenderTable.Elements("Sender"));
        }

        #endregion

        #region ISettingKeySource Members

        /// <summary>
        /// The dictionary is indexed by the base key, so Key is reduced with GetBaseKey for the
        /// lookup. The instance id taken from the full Key is then passed with the found element to
        /// ReplaceText, whose result is returned. An unknown base key gives null.
        /// </summary>
        public XElement GetKeyXml(string Key)
        {
            XElement ret;
            string BaseKey = Variables.InstanceXml.GetBaseKey(Key);
            if (!_KeysDictionary.TryGetValue(BaseKey, out ret))
            {
                return null;
            }
            return Variables.InstanceXml.ReplaceText(Variables.InstanceXml.GetInstanceIdOfKey(Key), ret);
        }

        #endregion

        /// <summary>
        /// ListGroup is implicitly 2.
        /// </summary>
        public enum CfgSrcStore { SettingTree = 1, ListGroup }

        /// <summary>
        /// The same instance is passed three times to VisitStarted, once for each source role.
        /// VisitEnded runs even when the chosen section is null, and any value other than
        /// SettingTree visits the list types.
        /// </summary>
        public void Visit(IVistConfigSource Visitor, CfgSrcStore Section)
        {
            if (Visitor == null)
            {
                throw new ArgumentNullException("Visitor");
            }
            Visitor.VisitStarted(this.ConfigInfo, this, this, this);

            if (Section == CfgSrcStore.SettingTree)
            {
                VisitHelper(GetSettingObjectTreeXml(), Visitor);
            }
            else
            {
                VisitHelper(GetListTypesXml(), Visitor);
            }
            Visitor.VisitEnded();
        }

        /// <summary>
        /// An element with child elements is a group: GroupStarted decides whether its children are
        /// visited, and GroupEnded is always called, with a null element. Any other element, even
        /// one with text, goes to Visit. The key is null when there is no Key attribute.
        /// </summary>
        private void VisitHelper(XElement Item, IVistConfigSource Visitor)
        {
            if (Item == null)
            {
                return;
            }

            string key = null;
            var kAttr = Item.Attribute("Key");
            if (kAttr != null)
            {
                key = kAttr.Value;
            }

            if (Item.HasElements)
            {
                if (Visitor.GroupStarted(Item.Name.LocalName, key, Item))
                {
                    foreach (var e in Item.Elements())
                    {
                        VisitHelper(e, Visitor);
                    }
                }
                Visitor.GroupEnded(Item.Name.LocalName, key, null);
                return;
            }
            Visitor.Visit(Item.Name.LocalName, key, Item);
        }

        private void PopulateKeyDictionary()
        {
            // Scanning the serialized stream with a reader, instead of querying the in-memory
            // tree, yields detached copies of each Key element.
            foreach (var key in ElementsNamed(XmlReader.Create(_ConfigStream), "Key"))
            {
                var keyName = GetAttribute(key, "Key");
                // The first Key element without a Key attribute ends the indexing, so any Key
                // elements after it stay unindexed.
                if (keyName == null)
                {
                    //This is to avoid processing a continually malformed file.
                    return;
                }
                try
                {
                    // A duplicate name makes Add throw ArgumentException, which is swallowed, so
                    // the first occurrence of a key is kept.
                    _KeysDictionary.Add(keyName, key);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A lazy forward-only scan. MoveToContent plus Read steps past the root start tag, so the
        /// root itself is never matched. Non-matching elements are entered with Read, so matches at
        /// any depth are found. ReadFrom consumes a whole matching element and leaves the reader on
        /// the following node, so same-named elements nested inside a match are not yielded
        /// separately.
        /// </summary>
        public static IEnumerable<XElement> ElementsNamed(XmlReader reader, string elementName)
        {
            reader.MoveToContent();
            reader.Read();

            while (!reader.EOF && reader.ReadState == ReadState.Interactive)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name.Equals(elementName))
                    {
                        XElement element = XNode.ReadFrom(reader) as XElement;
                        if (element != null)
                        {
                            yield return element;
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }
                else
                {
                    reader.Read();
                }
            }
        }

        #region ISettingKeySource Members


        /// <summary>
        /// Always returns an object, with EmptyMemMapSource for an unknown key, missing MemoryMaps
        /// or no MemoryMap with Index "0". The NullReferenceException catch covers MemoryMap
        /// elements without an Index attribute. Descendants also finds maps nested below
        /// MemoryMaps.
        /// </summary>
        public ZenteVel.ConfigMng.ISettingMemMapSource GetMemoryMap(string Key)
        {
            var keyXml = GetKeyXml(Key);
            if (keyXml == null)
            {
                return new EmptyMemMapSource();
            }

            try
            {
                var maps = keyXml.Element("MemoryMaps");
                if (maps == null)
                {
                    return new EmptyMemMapSource();
                }
                var FirstMap = maps.Descendants("MemoryMap").Where<XElement>(c => c.Attribute("Index").Value.Equals("0", StringComparison.Ordinal)).ToList();
                if (FirstMap.Count() == 0)
                {
                    return new EmptyMemMapSource();
                }
                return new MemMapXmlSource(FirstMap.First());
            }
            catch (NullReferenceException)
            {
                return new EmptyMemMapSource();
            }
        }

        public List<string> GetEventRegisters(string Key)
        {
            var keyXml = GetKeyXml(Key);
            if (keyXml == null)
            {
                return new List<string>();
            }
            var eventList = keyXml.Element("Events");
            // A missing Events element gives null here through GetAttribute, and so an empty list.
            // An empty Register attribute, however, splits into a one-item list holding an empty
            // string.
            var eventRegister = GetAttribute(eventList, "Register");
            if (eventRegister == null)
            {
                return new List<string>();
            }
            return new List<string>(eventRegister.Split(',')); ;
        }

        /// <summary>
        /// Unlike GetEventRegisters, an empty or whitespace-only Register gives an empty list.
        /// "A,B" gives ["A","B"].
        /// </summary>
        public IList<string> GetPostInitEventRegisters()
        {
            List<string> retVal = new List<string>();

            XElement postInitEvent = _ConfigXml.Element("PostInitEvents");
            if (postInitEvent != null)
            {
                string registerList = GetAttribute(postInitEvent, "Register");

                if (!string.IsNullOrWhiteSpace(registerList))
                {
                    retVal = registerList.Split(',').ToList();
                }
            }

            return retVal;
        }

        public List<XElement> GetAllTriggerGroups(string Key)
        {
            var keyXml = GetKeyXml(Key);
            if (keyXml == null)
            {
                return new List<XElement>();
            }
            var triggers = keyXml.Element("Triggers");
            if (triggers == null)
            {
                return new List<XElement>();
            }
            // Descendants includes TriggerGroup elements nested at any depth below Triggers.
            return triggers.Descendants("TriggerGroup").Select(c => c).ToList();
        }

        #endregion
    }
}
