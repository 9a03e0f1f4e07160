/*
 * Reads the parts of a device XML description: the header with its hardware ids, the
 * firmware-to-memory-map mappings, and the allowed conversion targets. Each method loads the whole
 * stream again with XElement.Load. A caller reading several parts must therefore supply a stream
 * positioned at the start of the XML each time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EvlaLinConfigurator.Library.Xml.ConfigManifest;
using ZenteVel.Package;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Versioning;
namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public class DeviceMngXml : IDeviceMngXml
    {
        #region IDeviceMngXml Members
        
        public DeviceXmlInfo GetHeader(Stream XmlFile)
        {
            XElement DevXml = XElement.Load(XmlFile);
            
            DeviceXmlInfo Info = new DeviceXmlInfo();
            Info.Key = ConfigSource.GetAttribute(DevXml, "Key");
            // Key, Version and MemoryMap are root attributes, read through
            // ConfigSource.GetAttribute.
            Info.Version = new FwVersion(ConfigSource.GetAttribute(DevXml, "Version"));
            Info.MemoryMap = ConfigSource.GetAttribute(DevXml, "MemoryMap");
            
            XElement Hids = DevXml.Element("HardwareIds");
            foreach (var Hid in Hids.Elements("HidHwId"))
            {
                // VID and PID are hexadecimal text. For example, "04D8" parses to 1240.
                int Vid = Convert.ToInt32(Hid.Attribute("VID").Value, 16);
                int Pid = Convert.ToInt32(Hid.Attribute("PID").Value, 16);
                
                HidHwId HwId = new HidHwId(Vid, Pid);
                Info.Add(HwId);
            }
            return Info;
        }
        
        public List<FwMap> GetFirmwareMappings(Stream XmlFile)
        {
            XElement DevXml = XElement.Load(XmlFile);
            XElement FwMaps = DevXml.Element("FirmwareMaps");
            
            // A missing or childless FirmwareMaps element returns null, not an empty list.
            if ((FwMaps == null) || (!FwMaps.HasElements)) { return null; }
            
            List<XElement> Maps = FwMaps.Elements("FirmwareMap").ToList();
            List<FwMap> FwMapList = new List<FwMap>(Maps.Count);
            foreach (var IMap in Maps)
            {
                FwMap Map = new FwMap();
                // FirmwareRange is a comma-separated list of versions. For example, "1.0,1.1"
                // yields two FwVersion entries that both map to the same MemoryMapVersion. Parts
                // are not trimmed before parsing.
                string[] Firmwares = ConfigSource.GetAttribute(IMap, "FirmwareRange").Split(',');
                List<FwVersion> FwVersions = new List<FwVersion>(Firmwares.Length);
                foreach (string FwStr in Firmwares)
                {
                    FwVersions.Add(new FwVersion(FwStr));
                }
                Map.FirmwareVersions = FwVersions;
                Map.MemoryMapVersion = new FwVersion(ConfigSource.GetAttribute(IMap, "MemoryMapVersion"));
                FwMapList.Add(Map);
            }
            return FwMapList;
        }

        public List<AllowedConvert> GetAllowedConversions(Stream XmlFile)
        {
            XElement DevXml = XElement.Load(XmlFile);
            XElement Conversions = DevXml.Element("Conversions");
            
            // As with firmware maps, null is returned when Conversions is missing or empty.
            if ((Conversions == null) || (!Conversions.HasElements)) { return null; }
            
            // Only AllowConvert children count. A Conversions element holding only other children
            // yields an empty list.
            List<XElement> AllowedCvs = Conversions.Elements("AllowConvert").ToList();
            List<AllowedConvert> ConvertList = new List<AllowedConvert>(AllowedCvs.Count);
            foreach (var DestDevice in AllowedCvs)
            {
                string DestinationDevKey = ConfigSource.GetAttribute(DestDevice, "DeviceKey");
                ConvertList.Add(new AllowedConvert(DestinationDevKey));
            }
            return ConvertList;
        }
        
        #endregion
    }
}
