/*
 * Records one device key a device may be converted to; DeviceMng.AllowedToConvertDevice checks
 * candidates against it.
 */
using System;

namespace ZenteVel.Package.Device
{
    public class AllowedConvert
    {
        private string _DeviceKey;

        public AllowedConvert(string DeviceKey)
        {
            _DeviceKey = DeviceKey;
        }

        public string DeviceKey
        {
            get { return _DeviceKey; }
        }

        public bool CanConvert(string DeviceKey)
        {
            // Exact ordinal, case-sensitive match; a null argument gives false.
            return _DeviceKey.Equals(DeviceKey, StringComparison.Ordinal);
        }
    }
}
