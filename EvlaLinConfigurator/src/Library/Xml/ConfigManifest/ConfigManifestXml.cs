/*
 * Converts a ConfigManifestMng to and from the master update file XML. StoreToXml writes one
 * MasterUpdateFile root holding Packages, Configurations, Cultures, Devices, Firmwares and
 * Conversions sections into a rewound MemoryStream. LoadFromXml reads those sections back into a
 * manager through its Add methods, in the same order they are written, and ends by calling
 * InitFinished. Firmware entries are handled in both directions by FirmwareDefXml. Device hardware
 * ids are nested as HidHwId children written in hex.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EvlaLinConfigurator.UiCore;
using ZenteVel.Logging;
using ZenteVel.Package.Manifest;
using ZenteVel.Versioning;

namespace EvlaLinConfigurator.Library.Xml.ConfigManifest;

public static class ConfigManifestXml
{
  /// <summary>
  /// Each manager collection becomes a list of elements. A null collection leaves its list null,
  /// and XElement ignores null content, so that section is written as an empty element rather than
  /// left out. The caller owns the returned stream.
  /// </summary>
  public static MemoryStream StoreToXml(ConfigManifestMng manager)
  {
    List<XElement> packageElements = null;
    if (manager.Packages != null)
    {
      packageElements = new List<XElement>(manager.Packages.Count);
      foreach (string package in manager.Packages)
      {
        XElement xelement = new XElement("Package", new XAttribute("Path", package));
        packageElements.Add(xelement);
      }
    }
    List<XElement> configElements = null;
    if (manager.Configs != null)
    {
      configElements = new List<XElement>(manager.Configs.Count);
      foreach (ConfigManifestDef config in manager.Configs)
      {
        // Devices and MemMapVersionCultureKeys are stored as comma-joined strings and split on
        // commas when loaded, so a key must not contain a comma to survive a round trip. A null
        // FileUrl is written as an empty string.
        XElement xelement = new XElement("Configuration", new XAttribute("Key", config.Key), new XAttribute("Version", config.Version), new XAttribute("MemoryMap", config.MemoryMapKey), new XAttribute("Rank", config.Rank), new XAttribute("DeviceKeys", string.Join(",", config.Devices)), new XAttribute("NameCultureKey", config.ConfigNameCultureKey), new XAttribute("VersionCultureKey", config.ConfigVersionCultureKey), new XAttribute("MemMapVersionCultureKeys", string.Join(",", config.MemMapVersionCultureKeys)), new XAttribute("FileName", config.FileName), new XAttribute("FileUrl", (config.FileUrl != null ? config.FileUrl : "")), new XAttribute("PackageUrl", config.PackageUrl));
        // MemMapVersions is written only when set. DeserializeConfigs checks for its absence and
        // then leaves MemoryMapVersions unassigned.
        if (config.MemoryMapVersions != null)
          xelement.Add(new XAttribute("MemMapVersions", string.Join<FwVersion>(",", config.MemoryMapVersions)));
        configElements.Add(xelement);
      }
    }
    List<XElement> cultureElements = null;
    if (manager.Cultures != null)
    {
      cultureElements = new List<XElement>(manager.Cultures.Count);
      foreach (CultureManifestDef culture in manager.Cultures)
      {
        XElement xelement = new XElement("Culture", new XAttribute("Version", culture.Version), new XAttribute("MemoryMap", culture.MemoryMapKey), new XAttribute("Type", culture.Type), new XAttribute("FileName", culture.FileName), new XAttribute("FileUrl", (culture.FileUrl != null ? culture.FileUrl : "")), new XAttribute("PackageUrl", culture.PackageUrl));
        cultureElements.Add(xelement);
      }
    }
    List<XElement> deviceElements = null;
    if (manager.Devices != null)
    {
      deviceElements = new List<XElement>(manager.Devices.Count);
      foreach (DeviceManifestDef device in manager.Devices)
      {
        // SerializeHidHw always adds a HardwareIds child, even with no ids, and
        // DeserializeHardwareIds needs that element when loading.
        XElement xelement = new XElement("Device", new XAttribute("Key", device.Key), new XAttribute("Version", device.Version), new XAttribute("MemoryMap", device.MemoryMapKey), new XAttribute("FileName", device.FileName), new XAttribute("FileUrl", (device.FileUrl != null ? device.FileUrl : "")), new XAttribute("PackageUrl", device.PackageUrl), SerializeHidHw(device.HwIds));
        deviceElements.Add(xelement);
      }
    }
    List<XElement> conversionElements = null;
    if (manager.Conversions != null)
    {
      conversionElements = new List<XElement>(manager.Conversions.Count);
      foreach (ConversionManifestDef conversion in manager.Conversions)
      {
        XElement xelement = new XElement("Conversion", new XAttribute("Key", conversion.Key), new XAttribute("Version", conversion.Version), new XAttribute("MemoryMap", conversion.MemoryMapKey), new XAttribute("FileName", conversion.FileName), new XAttribute("FileUrl", (conversion.FileUrl != null ? conversion.FileUrl : "")), new XAttribute("PackageUrl", conversion.PackageUrl));
        conversionElements.Add(xelement);
      }
    }
    // The sections are written in the order LoadFromXml reads them. The Firmwares section has no
    // null guard, so FirmwareManager and its Definitions must be set.
    XElement masterUpdateFile = new XElement("MasterUpdateFile", new XAttribute("redirect", "false"), new XElement("Packages", packageElements), new XElement("Configurations", configElements), new XElement("Cultures", cultureElements), new XElement("Devices", deviceElements), new XElement("Firmwares", FirmwareDefXml.SerializeToXml(manager.FirmwareManager.Definitions)), new XElement("Conversions", conversionElements));
    MemoryStream output = new MemoryStream();
    masterUpdateFile.Save(output);
    // Rewinds the stream so the caller can read or copy the XML from the start without seeking.
    output.Position = 0L;
    return output;
  }

  /// <summary>
  /// Returns false only when a NullReferenceException occurs, and logs it as a warning. That is how
  /// missing required elements or attributes show up, for example reading Value on an absent
  /// attribute in FirmwareDefXml. Other failures, such as malformed XML or a non-numeric Rank,
  /// propagate to the caller. Items added before a failure stay in the manager, and InitFinished is
  /// not called.
  /// </summary>
  public static bool LoadFromXml(ConfigManifestMng Manifest, Stream XmlStr)
  {
    bool loaded = true;
    try
    {
      XElement manifestXml = XElement.Load(XmlStr);
      ConfigManifestXml.DeserializePackages(manifestXml, Manifest);
      ConfigManifestXml.DeserializeConfigs(manifestXml, Manifest);
      ConfigManifestXml.DeserializeCultures(manifestXml, Manifest);
      ConfigManifestXml.DeserializeDevices(manifestXml, Manifest);
      Manifest.AddRange(FirmwareDefXml.ParseManifest(manifestXml));
      ConfigManifestXml.DeserializeConversions(manifestXml, Manifest);
      // Called last, so the manager finishes setup only after every section has been added.
      Manifest.InitFinished();
    }
    catch (NullReferenceException ex)
    {
      ZenteVel.Logging.Log.Logger.LogEvent(LogEventType.Warning, 0, string.Format("ConfigManifestXml>LoadFromXml: Exception when loading MFU file: {0}.", ex));
      loaded = false;
    }
    return loaded;
  }

  /// <summary>
  /// Writes VID and PID as at least four uppercase hex digits in invariant culture, so a Vid of
  /// 1234 becomes "04D2". DeserializeHardwareIds parses them back with base 16.
  /// </summary>
  private static XElement SerializeHidHw(List<HidHwId> HwIds)
  {
    XElement xelement = new XElement("HardwareIds");
    foreach (HidHwId hwId in HwIds)
    {
      XElement content = new XElement("HidHwId", new XAttribute("VID", hwId.Vid.ToString("X4", CultureInfo.InvariantCulture)), new XAttribute("PID", hwId.Pid.ToString("X4", CultureInfo.InvariantCulture)));
      xelement.Add(content);
    }
    return xelement;
  }

  private static void DeserializePackages(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element("Packages");
    // A missing or empty Packages section adds nothing. Every section reader below uses the same
    // guard.
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements("Package").ToList())
    {
      MngInstance.AddPackagePath(ConfigSource.GetAttribute(xobj, "Path"));
    }
  }

  private static void DeserializeConfigs(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element("Configurations");
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements("Configuration").ToList())
    {
      ConfigManifestDef config = new ConfigManifestDef();
      config.Key = ConfigSource.GetAttribute(xobj, "Key");
      config.Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      config.MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      string memMapVersions = ConfigSource.GetAttribute(xobj, "MemMapVersions");
      if (memMapVersions != null)
        config.MemoryMapVersions = FwVersion.Create(new List<string>(memMapVersions.Split(',')));
      // Rank is parsed in invariant culture, which matches how XAttribute writes the int. A
      // non-numeric value throws FormatException, which LoadFromXml does not catch.
      config.Rank = Convert.ToInt32(ConfigSource.GetAttribute(xobj, "Rank"), CultureInfo.InvariantCulture);
      // Splitting an empty attribute yields a list holding one empty string, not an empty list. A
      // config saved with no devices therefore reloads with one blank key.
      config.Devices = new List<string>(ConfigSource.GetAttribute(xobj, "DeviceKeys").Split(','));
      config.ConfigNameCultureKey = ConfigSource.GetAttribute(xobj, "NameCultureKey");
      config.ConfigVersionCultureKey = ConfigSource.GetAttribute(xobj, "VersionCultureKey");
      config.MemMapVersionCultureKeys = new List<string>(ConfigSource.GetAttribute(xobj, "MemMapVersionCultureKeys").Split(','));
      config.FileName = ConfigSource.GetAttribute(xobj, "FileName");
      config.FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      config.PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstance.Add(config);
    }
  }

  private static void DeserializeCultures(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element("Cultures");
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements("Culture").ToList())
    {
      CultureManifestDef culture = new CultureManifestDef();
      culture.Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      culture.Type = ConfigSource.GetAttribute(xobj, "Type");
      culture.MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      culture.FileName = ConfigSource.GetAttribute(xobj, "FileName");
      culture.FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      culture.PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstance.Add(culture);
    }
  }

  private static void DeserializeDevices(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element("Devices");
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements("Device").ToList())
    {
      DeviceManifestDef device = new DeviceManifestDef();
      device.Key = ConfigSource.GetAttribute(xobj, "Key");
      device.Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      device.MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      // Passes whatever HardwareIds element exists. If a device has none, Descendants runs on
      // null, and LoadFromXml's catch ends the whole load.
      ConfigManifestXml.DeserializeHardwareIds(xobj.Element("HardwareIds"), device);
      device.FileName = ConfigSource.GetAttribute(xobj, "FileName");
      device.FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      device.PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstance.Add(device);
    }
  }

  private static void DeserializeHardwareIds(XElement HwIdsXml, DeviceManifestDef ObjToEdit)
  {
    // Descendants also finds HidHwId elements nested below direct children. Each VID and PID is
    // parsed as hex, so "04D2" gives 1234. A missing attribute throws NullReferenceException, and
    // a non-hex value throws FormatException.
    foreach (XElement xelement in HwIdsXml.Descendants("HidHwId"))
    {
      int iVid = Convert.ToInt32(xelement.Attribute("VID").Value, 16);
      int iPid = Convert.ToInt32(xelement.Attribute("PID").Value, 16);
      HidHwId content = new HidHwId(iVid, iPid);
      ObjToEdit.Add(content);
    }
  }

  private static void DeserializeConversions(XElement ManifestXml, ConfigManifestMng MngInstanc)
  {
    XElement xelement = ManifestXml.Element("Conversions");
    if (xelement == null || !xelement.HasElements)
      return;
    // Reads Conversion entries the same way as cultures, with only attributes and no nested
    // elements.
    foreach (XElement xobj in xelement.Elements("Conversion").ToList())
    {
      ConversionManifestDef conversion = new ConversionManifestDef();
      conversion.Key = ConfigSource.GetAttribute(xobj, "Key");
      conversion.Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      conversion.MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      conversion.FileName = ConfigSource.GetAttribute(xobj, "FileName");
      conversion.FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      conversion.PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstanc.Add(conversion);
    }
  }
}
