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

/// <summary>
/// Converts a ConfigManifestMng to and from the master update file XML; each section is written and
/// read with the same element and attribute names, so a rename must be made on both sides.
/// </summary>
public static class ConfigManifestXml
{
  /// <summary>
  /// Returns a stream rewound to position 0, ready to read; the caller owns and disposes it. A null
  /// collection on the manager gives an empty section element, not a missing one.
  /// </summary>
  public static MemoryStream StoreToXml(ConfigManifestMng manager)
  {
    List<XElement> packageElements = null;
    if (manager.Packages != null)
    {
      packageElements = new List<XElement>(manager.Packages.Count);
      foreach (string package in manager.Packages)
      {
        XElement xelement = new XElement((XName) "Package", (object) new XAttribute((XName) "Path", (object) package));
        packageElements.Add(xelement);
      }
    }
    List<XElement> configElements = (List<XElement>) null;
    if (manager.Configs != null)
    {
      configElements = new List<XElement>(manager.Configs.Count);
      foreach (ConfigManifestDef config in manager.Configs)
      {
        // A null FileUrl becomes an empty string, but the other string fields are passed as they
        // are. DeviceKeys and MemMapVersionCultureKeys are comma-joined, so a key holding a comma
        // would split into two keys on load.
        XElement xelement = new XElement((XName) "Configuration", (object) new XAttribute((XName) "Key", (object) config.Key), (object) new XAttribute((XName) "Version", (object) ((ManifestBase) config).Version), (object) new XAttribute((XName) "MemoryMap", (object) ((ManifestBase) config).MemoryMapKey), (object) new XAttribute((XName) "Rank", (object) config.Rank), (object) new XAttribute((XName) "DeviceKeys", (object) string.Join(",", (IEnumerable<string>) config.Devices)), (object) new XAttribute((XName) "NameCultureKey", (object) config.ConfigNameCultureKey), (object) new XAttribute((XName) "VersionCultureKey", (object) config.ConfigVersionCultureKey), (object) new XAttribute((XName) "MemMapVersionCultureKeys", (object) string.Join(",", (IEnumerable<string>) config.MemMapVersionCultureKeys)), (object) new XAttribute((XName) "FileName", (object) ((ManifestBase) config).FileName), (object) new XAttribute((XName) "FileUrl", (object) (((ManifestBase) config).FileUrl != null ? ((ManifestBase) config).FileUrl : "")), (object) new XAttribute((XName) "PackageUrl", (object) ((ManifestBase) config).PackageUrl));
        // MemMapVersions is written only when set; the loader checks for the attribute and leaves
        // MemoryMapVersions unset when it is missing.
        if (config.MemoryMapVersions != null)
          xelement.Add((object) new XAttribute((XName) "MemMapVersions", (object) string.Join<FwVersion>(",", (IEnumerable<FwVersion>) config.MemoryMapVersions)));
        configElements.Add(xelement);
      }
    }
    List<XElement> cultureElements = (List<XElement>) null;
    if (manager.Cultures != null)
    {
      cultureElements = new List<XElement>(manager.Cultures.Count);
      foreach (CultureManifestDef culture in manager.Cultures)
      {
        XElement xelement = new XElement((XName) "Culture", (object) new XAttribute((XName) "Version", (object) ((ManifestBase) culture).Version), (object) new XAttribute((XName) "MemoryMap", (object) ((ManifestBase) culture).MemoryMapKey), (object) new XAttribute((XName) "Type", (object) culture.Type), (object) new XAttribute((XName) "FileName", (object) ((ManifestBase) culture).FileName), (object) new XAttribute((XName) "FileUrl", (object) (((ManifestBase) culture).FileUrl != null ? ((ManifestBase) culture).FileUrl : "")), (object) new XAttribute((XName) "PackageUrl", (object) ((ManifestBase) culture).PackageUrl));
        cultureElements.Add(xelement);
      }
    }
    List<XElement> deviceElements = (List<XElement>) null;
    if (manager.Devices != null)
    {
      deviceElements = new List<XElement>(manager.Devices.Count);
      foreach (DeviceManifestDef device in manager.Devices)
      {
        // The HardwareIds child is always written, so Devices.HwIds must not be null here.
        XElement xelement = new XElement((XName) "Device", (object) new XAttribute((XName) "Key", (object) device.Key), (object) new XAttribute((XName) "Version", (object) ((ManifestBase) device).Version), (object) new XAttribute((XName) "MemoryMap", (object) ((ManifestBase) device).MemoryMapKey), (object) new XAttribute((XName) "FileName", (object) ((ManifestBase) device).FileName), (object) new XAttribute((XName) "FileUrl", (object) (((ManifestBase) device).FileUrl != null ? ((ManifestBase) device).FileUrl : "")), (object) new XAttribute((XName) "PackageUrl", (object) ((ManifestBase) device).PackageUrl), (object) SerializeHidHw(device.HwIds));
        deviceElements.Add(xelement);
      }
    }
    List<XElement> conversionElements = (List<XElement>) null;
    if (manager.Conversions != null)
    {
      conversionElements = new List<XElement>(manager.Conversions.Count);
      foreach (ConversionManifestDef conversion in manager.Conversions)
      {
        XElement xelement = new XElement((XName) "Conversion", (object) new XAttribute((XName) "Key", (object) conversion.Key), (object) new XAttribute((XName) "Version", (object) ((ManifestBase) conversion).Version), (object) new XAttribute((XName) "MemoryMap", (object) ((ManifestBase) conversion).MemoryMapKey), (object) new XAttribute((XName) "FileName", (object) ((ManifestBase) conversion).FileName), (object) new XAttribute((XName) "FileUrl", (object) (((ManifestBase) conversion).FileUrl != null ? ((ManifestBase) conversion).FileUrl : "")), (object) new XAttribute((XName) "PackageUrl", (object) ((ManifestBase) conversion).PackageUrl));
        conversionElements.Add(xelement);
      }
    }
    // The section order here matches the order LoadFromXml reads them in. FirmwareManager and its
    // Definitions are used without a null check, unlike the other collections.
    XElement masterUpdateFile = new XElement((XName) "MasterUpdateFile", (object) new XAttribute((XName) "redirect", (object) "false"), (object) new XElement((XName) "Packages", (object) packageElements), (object) new XElement((XName) "Configurations", (object) configElements), (object) new XElement((XName) "Cultures", (object) cultureElements), (object) new XElement((XName) "Devices", (object) deviceElements), (object) new XElement((XName) "Firmwares", (object) FirmwareDefXml.SerializeToXml(manager.FirmwareManager.Definitions)), (object) new XElement((XName) "Conversions", (object) conversionElements));
    MemoryStream output = new MemoryStream();
    masterUpdateFile.Save((Stream) output);
    // Without the rewind a caller reading the stream would start at the end and get nothing.
    output.Position = 0L;
    return output;
  }

  /// <summary>
  /// Fills Manifest from the stream and returns false after logging a warning. Only
  /// NullReferenceException is caught, so format, parse and XML errors reach the caller.
  /// </summary>
  public static bool LoadFromXml(ConfigManifestMng Manifest, Stream XmlStr)
  {
    bool loaded = true;
    try
    {
      // A missing required attribute surfaces as NullReferenceException from the Split or Value
      // calls below, which is the case the catch reports.
      XElement manifestXml = XElement.Load(XmlStr);
      ConfigManifestXml.DeserializePackages(manifestXml, Manifest);
      ConfigManifestXml.DeserializeConfigs(manifestXml, Manifest);
      ConfigManifestXml.DeserializeCultures(manifestXml, Manifest);
      ConfigManifestXml.DeserializeDevices(manifestXml, Manifest);
      // Firmware is read after devices and configurations and before conversions, the same order
      // StoreToXml writes the sections in.
      Manifest.AddRange(FirmwareDefXml.ParseManifest(manifestXml));
      ConfigManifestXml.DeserializeConversions(manifestXml, Manifest);
      // Runs only when every section loaded; after a failure the manifest may hold entries from
      // the sections already read.
      Manifest.InitFinished();
    }
    catch (NullReferenceException ex)
    {
      ZenteVel.Logging.Log.Logger.LogEvent(LogEventType.Warning, 0, string.Format("ConfigManifestXml>LoadFromXml: Exception when loading MFU file: {0}.", (object) ex));
      loaded = false;
    }
    return loaded;
  }

  private static XElement SerializeHidHw(List<HidHwId> HwIds)
  {
    XElement xelement = new XElement((XName) "HardwareIds");
    foreach (HidHwId hwId in HwIds)
    {
      // VID and PID are written as four uppercase hex digits, for example 1234 becomes "04D2".
      // Values above 0xFFFF get more digits, and the loader still parses them as base 16.
      XElement content = new XElement((XName) "HidHwId", (object) new XAttribute((XName) "VID", (object) hwId.Vid.ToString("X4", (IFormatProvider) CultureInfo.InvariantCulture)), (object) new XAttribute((XName) "PID", (object) hwId.Pid.ToString("X4", (IFormatProvider) CultureInfo.InvariantCulture)));
      xelement.Add((object) content);
    }
    return xelement;
  }

  private static void DeserializePackages(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element((XName) "Packages");
    // A missing or empty section is skipped, so an empty manifest still loads.
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements((XName) "Package").ToList<XElement>())
    {
      string attribute = ConfigSource.GetAttribute(xobj, "Path");
      MngInstance.AddPackagePath(attribute);
    }
  }

  private static void DeserializeConfigs(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element((XName) "Configurations");
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements((XName) "Configuration").ToList<XElement>())
    {
      ConfigManifestDef config = new ConfigManifestDef();
      config.Key = ConfigSource.GetAttribute(xobj, "Key");
      ((ManifestBase) config).Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      ((ManifestBase) config).MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      string memMapVersions = ConfigSource.GetAttribute(xobj, "MemMapVersions");
      // A missing MemMapVersions leaves MemoryMapVersions at its default, which matches the writer
      // skipping it when null.
      if (memMapVersions != null)
        config.MemoryMapVersions = FwVersion.Create(new List<string>((IEnumerable<string>) memMapVersions.Split(',')));
      // Rank is parsed with the invariant culture, so it loads the same way under any UI culture.
      config.Rank = Convert.ToInt32(ConfigSource.GetAttribute(xobj, "Rank"), (IFormatProvider) CultureInfo.InvariantCulture);
      // An empty DeviceKeys attribute gives a list with one empty string, not an empty list.
      config.Devices = new List<string>((IEnumerable<string>) ConfigSource.GetAttribute(xobj, "DeviceKeys").Split(','));
      config.ConfigNameCultureKey = ConfigSource.GetAttribute(xobj, "NameCultureKey");
      config.ConfigVersionCultureKey = ConfigSource.GetAttribute(xobj, "VersionCultureKey");
      config.MemMapVersionCultureKeys = new List<string>((IEnumerable<string>) ConfigSource.GetAttribute(xobj, "MemMapVersionCultureKeys").Split(','));
      ((ManifestBase) config).FileName = ConfigSource.GetAttribute(xobj, "FileName");
      ((ManifestBase) config).FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      ((ManifestBase) config).PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstance.Add(config);
    }
  }

  private static void DeserializeCultures(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element((XName) "Cultures");
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements((XName) "Culture").ToList<XElement>())
    {
      CultureManifestDef culture = new CultureManifestDef();
      ((ManifestBase) culture).Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      culture.Type = ConfigSource.GetAttribute(xobj, "Type");
      ((ManifestBase) culture).MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      ((ManifestBase) culture).FileName = ConfigSource.GetAttribute(xobj, "FileName");
      ((ManifestBase) culture).FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      ((ManifestBase) culture).PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstance.Add(culture);
    }
  }

  private static void DeserializeDevices(XElement ManifestXml, ConfigManifestMng MngInstance)
  {
    XElement xelement = ManifestXml.Element((XName) "Devices");
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements((XName) "Device").ToList<XElement>())
    {
      DeviceManifestDef device = new DeviceManifestDef();
      device.Key = ConfigSource.GetAttribute(xobj, "Key");
      ((ManifestBase) device).Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      ((ManifestBase) device).MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      // Every Device element needs a HardwareIds child; if it is missing, the null reaches
      // DeviceHardwareIds and the whole load fails.
      ConfigManifestXml.DeserializeHardwareIds(xobj.Element((XName) "HardwareIds"), device);
      ((ManifestBase) device).FileName = ConfigSource.GetAttribute(xobj, "FileName");
      ((ManifestBase) device).FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      ((ManifestBase) device).PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstance.Add(device);
    }
  }

  private static void DeserializeHardwareIds(XElement HwIdsXml, DeviceManifestDef ObjToEdit)
  {
    foreach (XElement xelement in HwIdsXml.Descendants((XName) "HidHwId"))
    {
      // Parses the hex written by SerializeHidHw. Descendants also finds HidHwId elements nested
      // deeper than a direct child.
      int iVid = Convert.ToInt32(xelement.Attribute((XName) "VID").Value, 16 /*0x10*/);
      int iPid = Convert.ToInt32(xelement.Attribute((XName) "PID").Value, 16 /*0x10*/);
      HidHwId content = new HidHwId(iVid, iPid);
      ObjToEdit.Add(content);
    }
  }

  private static void DeserializeConversions(XElement ManifestXml, ConfigManifestMng MngInstanc)
  {
    XElement xelement = ManifestXml.Element((XName) "Conversions");
    if (xelement == null || !xelement.HasElements)
      return;
    foreach (XElement xobj in xelement.Elements((XName) "Conversion").ToList<XElement>())
    {
      ConversionManifestDef conversion = new ConversionManifestDef();
      conversion.Key = ConfigSource.GetAttribute(xobj, "Key");
      ((ManifestBase) conversion).Version = new FwVersion(ConfigSource.GetAttribute(xobj, "Version"));
      ((ManifestBase) conversion).MemoryMapKey = ConfigSource.GetAttribute(xobj, "MemoryMap");
      ((ManifestBase) conversion).FileName = ConfigSource.GetAttribute(xobj, "FileName");
      ((ManifestBase) conversion).FileUrl = ConfigSource.GetAttribute(xobj, "FileUrl");
      ((ManifestBase) conversion).PackageUrl = ConfigSource.GetAttribute(xobj, "PackageUrl");
      MngInstanc.Add(conversion);
    }
  }
}
