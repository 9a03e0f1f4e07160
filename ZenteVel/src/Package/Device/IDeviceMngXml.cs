/*
 * Declares readers that take a device XML stream and return its header, firmware mappings or
 * allowed conversions.
 */
using System.Collections.Generic;
using System.IO;

namespace ZenteVel.Package.Device
{
    public interface IDeviceMngXml
    {
        DeviceXmlInfo GetHeader(Stream XmlFile);

        List<FwMap> GetFirmwareMappings(Stream XmlFile);

        List<AllowedConvert> GetAllowedConversions(Stream XmlFile);
    }
}
