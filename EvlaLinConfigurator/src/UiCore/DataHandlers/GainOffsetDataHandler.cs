/*
 * Maps a value linearly using a gain and an offset read from XML: Convert computes (v - Offset) /
 * Gain and ConvertBack computes v * Gain + Offset, so each inverts the other.
 */
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using System;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    public class GainOffsetDataHandler : IDataHandler
    {

        private readonly double _gain;
        private readonly double _offset;
        
        public GainOffsetDataHandler(XElement ConfigInfo)
        {
            string gainString = ConfigInfo.GetAttribute("Gain");
            string offsetString = ConfigInfo.GetAttribute("Offset");
            // Parsing uses the invariant culture, so a value such as "0.5" reads the same under
            // any machine locale.
            _gain = System.Convert.ToDouble(gainString, System.Globalization.CultureInfo.InvariantCulture);
            _offset = System.Convert.ToDouble(offsetString, System.Globalization.CultureInfo.InvariantCulture);
        }

        // It doesn't support masking of bits, so be careful if using this conversion.
        public Val Convert(Mem RemoteData, IFindControl ControlsHost, Val Value)
        {
            // Example: with Gain 0.5 and Offset 10, a raw 30 becomes (30 - 10) / 0.5 = 40, and
            // ConvertBack turns 40 into 40 * 0.5 + 10 = 30.
            return new DoubleVal((ValConvert.ToDouble(Value) - _offset) / _gain);
        }

        public Val ConvertBack(Mem RemoteData, IFindControl ControlsHost, Val Value)
        {
            return new DoubleVal(ValConvert.ToDouble(Value) * _gain + _offset);
        }

    }
}
