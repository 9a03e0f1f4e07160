/*
 * Reads and writes string settings kept as Setting elements with Key and Value attributes under a
 * CommonAppSettings root, in an XML file reached through an IFileIO. A lookup first searches that
 * file and, when it yields no value, falls back to the application's standard appSettings section.
 * Writes remove any elements with the same key, append the new one and save the whole document
 * back. When the file is missing or a load hit malformed XML, Regenerate replaces it with an empty
 * root before work continues.
 */
using System;
using System.Configuration;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ZenteVel.FileAccess;
using ZenteVel.Logging;

namespace EvlaLinConfigurator.Library.AppSettings
{
    public class AppConfig
    {
        private IFileIO _FileIo;
        /// <summary>
        /// Set by Load on an XmlException and cleared once Regenerate has rewritten the file.
        /// </summary>
        private bool _IsXmlInvalid = false;

        public AppConfig(IFileIO FileAccess)
        {
            _FileIo = FileAccess;
        }

        private string _PackageSearchDir = null;
        private bool _IsLoaded_PackageSearchDir = false;
        /// <summary>
        /// Reads the file only on the first get; the setter writes through only when the value
        /// changes, and a null value stores a Setting with no Value attribute.
        /// </summary>
        public string PackageSearchDir
        {
            get
            {
                if (!_IsLoaded_PackageSearchDir)
                {
                    _PackageSearchDir = GetValue("PackageSearchDirectory");
                    _IsLoaded_PackageSearchDir = true;
                }

                return _PackageSearchDir;
            }

            set
            {
                if (_PackageSearchDir != value)
                {
                    StoreValue("PackageSearchDirectory", value);
                    _PackageSearchDir = value;
                }
            }
        }

        /// <summary>
        /// Null keys throw ArgumentException; returns null when neither source has a value for the
        /// key.
        /// </summary>
        public string GetValue(string Key)
        {
            if (Key == null)
            {
                throw (new ArgumentException("Key is null"));
            }

            // stored in config file
            XElement ReturnElement = GetKeyXml(Key);

            // Runs after the lookup, so a file that Load found broken is rebuilt for later calls
            // without changing the value already read.
            Regenerate();
            string ReturnString = null;
            if (ReturnElement != null)
            {
                // When no Setting matched, GetKeyXml hands back the root element, whose Value
                // attribute is read here.
                XAttribute value = ReturnElement.Attribute("Value");
                if (value != null)
                {
                    ReturnString = value.Value;
                }
            }

            // try the common settings (these are preserved on a version new install, 
            // other xml config file is not)
            if (ReturnString == null)
            {
                try
                {
                ReturnString = ConfigurationManager.AppSettings[Key];
            }
            catch (ConfigurationErrorsException)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "AppConfig>GetValue.  ConfigurationErrorsException when try to get key " + Key);
                ReturnString = null;
            }
            }

            return ReturnString;
        }

        public void StoreValue(string Key, string Value)
        {
            XAttribute KeyAttribute;
            XElement ConfigXml = Load();

            // Load comes first because it is what detects invalid XML; Regenerate then overwrites
            // such a file with an empty root.
            Regenerate();

            if (ConfigXml != null)
            {
                // ToList takes a copy so elements can be removed inside the loop; elements without
                // a Key are dropped and every element with this key is removed, so duplicates
                // collapse into the one appended below.
                foreach (XElement Element in ConfigXml.Elements("Setting").ToList())
                {
                    KeyAttribute = Element.Attribute("Key");
                    if (KeyAttribute == null)
                    {
                        Element.Remove();
                        continue;
                    }
                    
                    if (KeyAttribute.Value == Key)
                    {
                        Element.Remove();
                    }
                }
            }
            else
            {
                // A failed first load is retried after Regenerate has written an empty root.
                ConfigXml = Load();
            }

            if (ConfigXml != null)
            {
                XElement NewElement = new XElement("Setting", new XAttribute("Key", Key), Value == null ? null : new XAttribute("Value", Value));

                ConfigXml.Add(NewElement);
                // The document is written to memory and rewound so SaveSync receives it from its
                // start.
                System.IO.MemoryStream SaveStream = new System.IO.MemoryStream();
                ConfigXml.Save(SaveStream);

                SaveStream.Position = 0;
                _FileIo.SaveSync(SaveStream);
            }
            else
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "AppConfig>SetCommonAppSetting. File error after regeneration.");
            }
        }

        /// <summary>
        /// Returns the first Setting with the key. With no match, or when the query throws, for
        /// example on a Setting lacking a Key attribute, the root element is returned; if the file
        /// failed to load, the result is null.
        /// </summary>
        public XElement GetKeyXml(string Key)
        {
            XElement RootElement = Load();
            try
            {
                var ReturnValue = from e in RootElement.Descendants("Setting")
                                  where e.Attribute("Key").Value.Equals(Key)
                                  select e;

                var ReturnList = ReturnValue.ToList();

                if (ReturnList.Count() != 0)
                {
                    return ReturnList[0];
                }
            }
            catch(Exception e)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "AppConfig>GetKeyXml.  Unhandled Exception when try to get key: " + e.ToString());
            }
            return RootElement;
        }

        public XElement Load()
        {
            using (var Stream = _FileIo.OpenSync())
            {
                if (Stream == null)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "AppConfig>Load.  Can't open file.");
                    return null;
                }

                Stream.Position = 0;

                XElement ReturnItem = null;

                try
                {
                    ReturnItem = XElement.Load(Stream);
                }
                catch(System.Security.SecurityException e)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "AppConfig>Load.  SecurityException: " + e.ToString());

                    ReturnItem = null;
                }
                catch(XmlException e)
                {
                    // Flags the file so the next Regenerate deletes and rebuilds it; the other
                    // failures only return null.
                    _IsXmlInvalid = true;
                    Log.Logger.LogEvent(LogEventType.Error, 0, "AppConfig>Load.  XmlException: " + e.ToString());

                    ReturnItem = null;
                }
                catch (Exception e)
                {
                    Log.Logger.LogEvent(LogEventType.Error, 0, "AppConfig>Load.  Unhandled Exception when try to get key: " + e.ToString());

                    ReturnItem = null;
                }

                return ReturnItem;
            }
        }

        /// <summary>
        /// Does nothing if the file exists and last parsed; otherwise deletes any existing file and
        /// writes an empty CommonAppSettings root, dropping all stored settings.
        /// </summary>
        private void Regenerate()
        {
            if ((!_IsXmlInvalid) && _FileIo.Exists())
            {
                return;
            }

            if (_FileIo.Exists())
            {
                _FileIo.Delete();
            }

            var ConfigXml = new XElement("CommonAppSettings");
            System.IO.MemoryStream SaveStream = new System.IO.MemoryStream();

            ConfigXml.Save(SaveStream);
            SaveStream.Position = 0;
            _FileIo.SaveSync(SaveStream);
            _IsXmlInvalid = false;
        }
    }
}
