/*
 * Translates between a 12-byte position record and a GeolocationVal. Latitude uses bytes 0 to 5
 * and longitude uses bytes 6 to 11. Each has a sign flag, a zero byte, a little-endian count of
 * whole degrees and a little-endian count of thousandths. Convert decodes only bytes that pass
 * VerifyBytes and otherwise returns a 255, 255 position. ConvertBack writes a valid GeolocationVal
 * in the same layout.
 */
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using ZenteVel.Utility;
using System;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    public class GeolocationMemDataHandler : IDataHandler
    {

        public GeolocationMemDataHandler(XElement ConfigInfo)
        {
            // this handler has no configuration properties
        }

        public Val Convert(Mem RemoteData, IFindControl ControlsHost, Val Value)
        {
            Val returnVal;
            if (Value is ByteArrayVal byteMem && byteMem.IsValid && VerifyBytes(byteMem.Value))
            {
                // Example: bytes 0, 0, 45, 0, 0xF4, 0x01 give 45 + 500 / 1000 = 45.5; a nonzero
                // byte 0 would make the result -45.5.
                var latitude = (byteMem.Value[2] + (byteMem.Value[3] * 256) + (((byteMem.Value[4]) + (byteMem.Value[5] * 256)) / 1000d)) * (byteMem.Value[0] == 0 ? 1 : -1);
                var longitude = (byteMem.Value[8] + (byteMem.Value[9] * 256) + (((byteMem.Value[10]) + (byteMem.Value[11] * 256)) / 1000d)) * (byteMem.Value[6] == 0 ? 1 : -1);
                returnVal = new GeolocationVal(latitude, longitude);
            }
            else // default to invalid position
            {
                returnVal = new GeolocationVal(255, 255);
            }
            return returnVal;
        }

        public Val ConvertBack(Mem RemoteData, IFindControl ControlsHost, Val Value)
        {
            ByteArrayVal returnVal;
            if (Value is GeolocationVal geoVal && geoVal.IsValid)
            {
                byte[] data = new byte[12];
                // The sign needs its own flag byte because the degrees are stored as an absolute
                // value; -0.5 truncates to 0 whole degrees and would otherwise lose its sign.
                if (geoVal.Latitude < 0)
                    data[0] = 1;
                data[1] = 0;
                data[2] = System.Convert.ToByte(Math.Truncate(Math.Abs(geoVal.Latitude)));
                data[3] = 0;
                // The fraction is stored in thousandths: 45.5 gives 0.5 * 1000 = 500, which the
                // Numbers helpers split into low and high bytes, matching how Convert reads bytes
                // 4 and 5.
                data[4] = Numbers.GetLowByte((Math.Abs(geoVal.Latitude) % 1) * 1000.0);
                data[5] = Numbers.GetHighByte((Math.Abs(geoVal.Latitude) % 1) * 1000.0);
                if (geoVal.Longitude < 0)
                    data[6] = 1;
                data[7] = 0;
                data[8] = System.Convert.ToByte(Math.Truncate(Math.Abs(geoVal.Longitude)));
                data[9] = 0;
                data[10] = Numbers.GetLowByte((Math.Abs(geoVal.Longitude) % 1) * 1000.0);
                data[11] = Numbers.GetHighByte((Math.Abs(geoVal.Longitude) % 1) * 1000.0);
                returnVal = new ByteArrayVal(data);
            }
            else // default to invalid bytes
            {
                returnVal = new ByteArrayVal(new byte[6]);
            }

            return returnVal;
        }

        private static bool VerifyBytes(byte[] data)
        {

            bool returnVal = false;
            // The limits follow the encoding: a flag of 0 or 1, a pad byte of 0, at most 89 whole
            // degrees of latitude or 179 of longitude, and at most 999 thousandths. Null or
            // shorter data fails.
            if (data != null && data.Length >= 12 &&
                data[0] <= 1 && data[1] == 0 && data[2] + (data[3] * 256) <= 89 && data[4] + (data[5] * 256) <= 999 && // verify latitudes aren't out of bounds
                data[6] <= 1 && data[7] == 0 && data[8] + (data[9] * 256) <= 179 && data[10] + (data[11] * 256) <= 999) // verify longitudes aren't out of bounds
                returnVal = true;
            return returnVal;
        }

    }
}
