/*
 * Fills the version and serial fields of an sDeviceInfo from raw memory segments. The first
 * segment holds two 12-byte ASCII version strings at offsets 0 and 16, and the second holds a
 * 4-byte little-endian serial number at offset 24. Each field is written only when its value
 * parses as valid or positive; otherwise the earlier value is kept. At least two segments are
 * needed, or indexing Data[1] throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ZenteVel.Versioning;
using ZalnoRix.Main;

namespace IxriLix.Device
{
    public static class TgProIdData
    {
        public static void Populate(sDeviceInfo Device, List<DataSegment> Data)
        {
            // Hardware Version
            FwVersion hwVer = CreateHardwareVersion(Data[0].Bytes.Take(12).ToArray());
            // An invalid or unparsable hardware string leaves DeviceHardwareVersion unchanged.
            if (hwVer != null && hwVer.IsValid)
            {
                Device.DeviceHardwareVersion = hwVer.ToString();
            }

            // Firmware Version
            FwVersion appVer = CreateFirmwareVersion(Data[0].Bytes.Skip(16).Take(12).ToArray());
            if (appVer != null && appVer.IsValid)
            {
                Device.DeviceFirmwareVersion = appVer;
            }

            // Serial Number
            int serNum = CreateSerialNumber(Data[1].Bytes.Skip(24).Take(4).ToArray());
            // A zero value, from a short segment or from all-zero bytes, and a negative value both
            // leave DeviceSerialNumber as it was.
            if (serNum > 0)
            {
                Device.DeviceSerialNumber = serNum.ToString();
            }

        }

        #region Parsing Data

        private static FwVersion CreateHardwareVersion(byte[] Data)
        {
            string data = null;

            if (Data != null)
            {
                try
                {
                    data = System.Text.Encoding.ASCII.GetString(Data);
                }
                catch (ArgumentException)
                {
                }
            }

            // all statements in this method assume Data will be ASCII type
            return FwStrParser.Parse(data);
        }

        private static FwVersion CreateFirmwareVersion(byte[] Data)
        {
            string data = null;

            if (Data != null)
            {
                try
                {
                    data = System.Text.Encoding.ASCII.GetString(Data);
                }
                catch (ArgumentException)
                {
                }
            }

            // all statements in this method assume Data will be ASCII type
            return FwStrParser.Parse(data);
        }

        /// <summary>
        /// Example: bytes 0x10, 0x27, 0x00, 0x00 give 16 + 39*256 = 10000. If the fourth byte is
        /// 0x80 or above, the product wraps to a negative value in the default unchecked context,
        /// and Populate then skips it; any length other than 4 returns 0.
        /// </summary>
        private static int CreateSerialNumber(byte[] Data)
        {
            if (Data.Length == 4)
            {
                // stored as little endian numeric
                return (((int)Data[0])
                    + (((int)Data[1]) * 256)
                    + (((int)Data[2]) * 256 * 256)
                    + (((int)Data[3]) * 256 * 256 * 256));
            }
            return 0;
        }

        #endregion
    }
}
