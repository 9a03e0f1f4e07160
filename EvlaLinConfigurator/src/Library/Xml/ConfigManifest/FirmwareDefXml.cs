using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZenteVel.Package.Manifest;
using ZenteVel.Versioning;

namespace EvlaLinConfigurator.Library.Xml.ConfigManifest;

/// <summary>
/// Reads and writes the Firmwares section, including each firmware's install recommendations.
/// </summary>
public static class FirmwareDefXml
{
  public static List<FwManifestDef> ParseManifest(XElement ManifestXml)
  {
    List<FwManifestDef> fwManifestDefList = new List<FwManifestDef>();
    XElement xelement = ManifestXml.Element((XName) "Firmwares");
    // A missing Firmwares section gives an empty list. Unlike the other sections, this is handled
    // without the HasElements check.
    if (xelement != null)
    {
      foreach (XElement fwXml in xelement.Elements((XName) "Firmware"))
        fwManifestDefList.Add(FirmwareDefXml.ParseFwManifestDef(fwXml));
    }
    return fwManifestDefList;
  }

  private static FwManifestDef ParseFwManifestDef(XElement FirmwareXml)
  {
    FwManifestDef fwManifestDef = new FwManifestDef();
    // Key, Version, Type, DeviceKey and FileName are required. If one is missing, Value on null
    // throws, and LoadFromXml reports that as a failed load.
    fwManifestDef.Key = FirmwareXml.Attribute((XName) "Key").Value;
    ((ManifestBase) fwManifestDef).Version = new FwVersion(FirmwareXml.Attribute((XName) "Version").Value);
    fwManifestDef.FirmwareType = FirmwareDefXml.ParseFirmwareType(FirmwareXml.Attribute((XName) "Type").Value);
    fwManifestDef.DeviceKeys = new List<string>((IEnumerable<string>) FirmwareXml.Attribute((XName) "DeviceKey").Value.Split(','));
    ((ManifestBase) fwManifestDef).FileName = FirmwareXml.Attribute((XName) "FileName").Value;
    XAttribute fileUrlAttribute = FirmwareXml.Attribute((XName) "FileUrl");
    ((ManifestBase) fwManifestDef).FileUrl = fileUrlAttribute != null ? fileUrlAttribute.Value : "";
    XAttribute packageUrlAttribute = FirmwareXml.Attribute((XName) "PackageUrl");
    ((ManifestBase) fwManifestDef).PackageUrl = packageUrlAttribute != null ? packageUrlAttribute.Value : "";
    foreach (XElement installXml in FirmwareXml.Elements((XName) "Install"))
      fwManifestDef.AddInstallTip(FirmwareDefXml.ParseInstallReq(installXml));
    return fwManifestDef;
  }

  private static FwType ParseFirmwareType(string TypeAttribute)
  {
    // Any value other than "Bootloader", including a typo, is read as App.
    FwType fwType = FwType.App;
    if (TypeAttribute == "Bootloader")
      fwType = FwType.Bootloader;
    return fwType;
  }

  private static InstallReq ParseInstallReq(XElement InstallXml)
  {
    InstallType installType = FirmwareDefXml.ParseInstallTipLevel(InstallXml.Attribute((XName) "Level").Value);
    // Only the first child of AppliesWhen is used. A missing AppliesWhen throws
    // NullReferenceException, and an empty one makes First throw InvalidOperationException, which
    // LoadFromXml does not catch.
    IFwInstallCompare comparer = FirmwareDefXml.ParseFwInstallCompare(InstallXml.Element((XName) "AppliesWhen").Elements().First<XElement>());
    return new InstallReq(installType, comparer);
  }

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
      // An unknown level falls back to Optional, so a misspelled level lowers the recommendation
      // without any error.
      default:
        installType = InstallType.Optional;
        break;
    }
    return installType;
  }

  private static IFwInstallCompare ParseFwInstallCompare(XElement CompareXml)
  {
    // The compare element name is not checked; only its DeviceKey, FwType and Version attributes
    // are read.
    return (IFwInstallCompare) new FwInstallCompare(CompareXml.Attribute((XName) "DeviceKey").Value, FirmwareDefXml.ParseFirmwareType(CompareXml.Attribute((XName) "FwType").Value), new FwVersion(CompareXml.Attribute((XName) "Version").Value));
  }

  public static List<XElement> SerializeToXml(List<FwManifestDef> FirmwareDefs)
  {
    List<XElement> xelementList = new List<XElement>(FirmwareDefs.Count);
    foreach (FwManifestDef firmwareDef in FirmwareDefs)
      xelementList.Add(FirmwareDefXml.SerializeDef(firmwareDef));
    return xelementList;
  }

  /// <summary>
  /// Writes the same attribute names ParseFwManifestDef reads. Multiple device keys are
  /// comma-joined into the single DeviceKey attribute.
  /// </summary>
  private static XElement SerializeDef(FwManifestDef FirmwareDef)
  {
    return new XElement((XName) "Firmware", (object) new XAttribute((XName) "Key", (object) FirmwareDef.Key), (object) new XAttribute((XName) "Version", (object) ((ManifestBase) FirmwareDef).Version), (object) new XAttribute((XName) "Type", (object) FirmwareDefXml.StringifyFirmwareType(FirmwareDef.FirmwareType)), (object) new XAttribute((XName) "DeviceKey", (object) string.Join(",", (IEnumerable<string>) FirmwareDef.DeviceKeys)), (object) new XAttribute((XName) "FileName", (object) ((ManifestBase) FirmwareDef).FileName), (object) new XAttribute((XName) "FileUrl", (object) (((ManifestBase) FirmwareDef).FileUrl != null ? ((ManifestBase) FirmwareDef).FileUrl : "")), (object) new XAttribute((XName) "PackageUrl", (object) ((ManifestBase) FirmwareDef).PackageUrl), (object) FirmwareDefXml.SerializeInstallTips(FirmwareDef.InstallTips));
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
    return new XElement((XName) "Install", (object) new XAttribute((XName) "Level", (object) FirmwareDefXml.LevelToString(InstallTip.Type)), (object) new XElement((XName) "AppliesWhen", (object) FirmwareDefXml.SerializeCompare((IFwInstallCompare) InstallTip.Comparer)));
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
      // Values outside the four known levels are written as Optional, matching the parser's
      // fallback.
      default:
        str = "Optional";
        break;
    }
    return str;
  }

  private static XElement SerializeCompare(IFwInstallCompare Compare)
  {
    // Assumes every comparer is a FwInstallCompare; any other IFwInstallCompare implementation
    // throws InvalidCastException here.
    return new XElement((XName) "FwVerComp", (object) new XAttribute((XName) "DeviceKey", (object) ((FwInstallCompare) Compare).DeviceKey), (object) new XAttribute((XName) "FwType", (object) FirmwareDefXml.StringifyFirmwareType(((FwInstallCompare) Compare).FirmwareType)), (object) new XAttribute((XName) "Version", (object) ((FwInstallCompare) Compare).Version));
  }
}
