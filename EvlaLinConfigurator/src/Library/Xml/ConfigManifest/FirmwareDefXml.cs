/*
 * Converts firmware definitions between FwManifestDef objects and Firmware elements under a
 * Firmwares section. Each element carries Install children whose AppliesWhen holds one FwVerComp
 * comparison. ParseManifest and SerializeToXml are the entry points that ConfigManifestXml calls
 * when loading and storing. The private helpers map the firmware type and install level to and
 * from fixed strings, with unknown strings falling back to App and Optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZenteVel.Package.Manifest;
using ZenteVel.Versioning;

namespace EvlaLinConfigurator.Library.Xml.ConfigManifest;

public static class FirmwareDefXml
{
  /// <summary>
  /// A missing Firmwares section yields an empty list rather than null.
  /// </summary>
  public static List<FwManifestDef> ParseManifest(XElement ManifestXml)
  {
    List<FwManifestDef> fwManifestDefList = new List<FwManifestDef>();
    XElement xelement = ManifestXml.Element("Firmwares");
    if (xelement != null)
    {
      foreach (XElement fwXml in xelement.Elements("Firmware"))
        fwManifestDefList.Add(FirmwareDefXml.ParseFwManifestDef(fwXml));
    }
    return fwManifestDefList;
  }

  private static FwManifestDef ParseFwManifestDef(XElement FirmwareXml)
  {
    FwManifestDef fwManifestDef = new FwManifestDef();
    // Key, Version, Type, DeviceKey and FileName are required. Reading Value on an absent
    // attribute throws NullReferenceException, which LoadFromXml turns into a failed load. FileUrl
    // and PackageUrl are optional and default to an empty string.
    fwManifestDef.Key = FirmwareXml.Attribute("Key").Value;
    fwManifestDef.Version = new FwVersion(FirmwareXml.Attribute("Version").Value);
    fwManifestDef.FirmwareType = FirmwareDefXml.ParseFirmwareType(FirmwareXml.Attribute("Type").Value);
    fwManifestDef.DeviceKeys = new List<string>(FirmwareXml.Attribute("DeviceKey").Value.Split(','));
    fwManifestDef.FileName = FirmwareXml.Attribute("FileName").Value;
    XAttribute fileUrlAttribute = FirmwareXml.Attribute("FileUrl");
    fwManifestDef.FileUrl = fileUrlAttribute != null ? fileUrlAttribute.Value : "";
    XAttribute packageUrlAttribute = FirmwareXml.Attribute("PackageUrl");
    fwManifestDef.PackageUrl = packageUrlAttribute != null ? packageUrlAttribute.Value : "";
    foreach (XElement installXml in FirmwareXml.Elements("Install"))
      fwManifestDef.AddInstallTip(FirmwareDefXml.ParseInstallReq(installXml));
    return fwManifestDef;
  }

  /// <summary>
  /// The comparison is exact and case-sensitive, so only "Bootloader" maps to Bootloader.
  /// "bootloader", "App" or any other text gives App.
  /// </summary>
  private static FwType ParseFirmwareType(string TypeAttribute)
  {
    FwType fwType = FwType.App;
    if (TypeAttribute == "Bootloader")
      fwType = FwType.Bootloader;
    return fwType;
  }

  private static InstallReq ParseInstallReq(XElement InstallXml)
  {
    InstallType installType = FirmwareDefXml.ParseInstallTipLevel(InstallXml.Attribute("Level").Value);
    // Takes the first child of AppliesWhen whatever its name, so the FwVerComp name written by
    // SerializeCompare is not checked on load. An empty AppliesWhen makes First throw
    // InvalidOperationException.
    IFwInstallCompare comparer = FirmwareDefXml.ParseFwInstallCompare(InstallXml.Element("AppliesWhen").Elements().First<XElement>());
    return new InstallReq(installType, comparer);
  }

  /// <summary>
  /// Unknown level strings become Optional, matching LevelToString's default, so each level
  /// round-trips only by its exact name.
  /// </summary>
  private static InstallType ParseInstallTipLevel(string LevelAttribute)
  {
    InstallType installType;
    switch (LevelAttribute)
    {
      case "Optional":
        installType = InstallType.Optional;
        break;
      case "Recommended":
        installType = InstallType.Recommended;
        break;
      case "StronglyRecommended":
        installType = InstallType.StronglyRecommended;
        break;
      case "Required":
        installType = InstallType.Required;
        break;
      default:
        installType = InstallType.Optional;
        break;
    }
    return installType;
  }

  private static IFwInstallCompare ParseFwInstallCompare(XElement CompareXml)
  {
    return new FwInstallCompare(CompareXml.Attribute("DeviceKey").Value, FirmwareDefXml.ParseFirmwareType(CompareXml.Attribute("FwType").Value), new FwVersion(CompareXml.Attribute("Version").Value));
  }

  /// <summary>
  /// Writes one Firmware element per definition in list order. FirmwareDefs must not be null.
  /// </summary>
  public static List<XElement> SerializeToXml(List<FwManifestDef> FirmwareDefs)
  {
    List<XElement> xelementList = new List<XElement>(FirmwareDefs.Count);
    foreach (FwManifestDef firmwareDef in FirmwareDefs)
      xelementList.Add(FirmwareDefXml.SerializeDef(firmwareDef));
    return xelementList;
  }

  private static XElement SerializeDef(FwManifestDef FirmwareDef)
  {
    // A null FileUrl is written as an empty string, which ParseFwManifestDef reads back as ""
    // rather than null.
    return new XElement("Firmware", new XAttribute("Key", FirmwareDef.Key), new XAttribute("Version", FirmwareDef.Version), new XAttribute("Type", FirmwareDefXml.StringifyFirmwareType(FirmwareDef.FirmwareType)), new XAttribute("DeviceKey", string.Join(",", FirmwareDef.DeviceKeys)), new XAttribute("FileName", FirmwareDef.FileName), new XAttribute("FileUrl", (FirmwareDef.FileUrl != null ? FirmwareDef.FileUrl : "")), new XAttribute("PackageUrl", FirmwareDef.PackageUrl), FirmwareDefXml.SerializeInstallTips(FirmwareDef.InstallTips));
  }

  private static string StringifyFirmwareType(FwType FirmwareType)
  {
    string str = "App";
    if (FirmwareType == FwType.Bootloader)
      str = "Bootloader";
    return str;
  }

  private static List<XElement> SerializeInstallTips(List<InstallReq> InstallTips)
  {
    List<XElement> xelementList = new List<XElement>();
    foreach (InstallReq installTip in InstallTips)
      xelementList.Add(FirmwareDefXml.SerializeInstallTip(installTip));
    return xelementList;
  }

  private static XElement SerializeInstallTip(InstallReq InstallTip)
  {
    return new XElement("Install", new XAttribute("Level", FirmwareDefXml.LevelToString(InstallTip.Type)), new XElement("AppliesWhen", FirmwareDefXml.SerializeCompare(InstallTip.Comparer)));
  }

  private static string LevelToString(InstallType InstallTipLevel)
  {
    string str;
    switch (InstallTipLevel)
    {
      case InstallType.Optional:
        str = "Optional";
        break;
      case InstallType.Recommended:
        str = "Recommended";
        break;
      case InstallType.StronglyRecommended:
        str = "StronglyRecommended";
        break;
      case InstallType.Required:
        str = "Required";
        break;
      default:
        str = "Optional";
        break;
    }
    return str;
  }

  /// <summary>
  /// Casts to FwInstallCompare to read its fields, so any other IFwInstallCompare implementation
  /// throws InvalidCastException here.
  /// </summary>
  private static XElement SerializeCompare(IFwInstallCompare Compare)
  {
    return new XElement("FwVerComp", new XAttribute("DeviceKey", ((FwInstallCompare) Compare).DeviceKey), new XAttribute("FwType", FirmwareDefXml.StringifyFirmwareType(((FwInstallCompare) Compare).FirmwareType)), new XAttribute("Version", ((FwInstallCompare) Compare).Version));
  }
}
