using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using System;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    /// <summary>
    /// Decodes a single packed BCD byte into its decimal value.
    /// </summary>
    public class BcdDataHandler : IDataHandler
    {
        public BcdDataHandler(XElement ConfigInfo)
        {
            // there is no configuration info for this data handlers
        }

        // It doesn't support masking of bits, so be careful if using this conversion.
        public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            var gVal = ValConvert.ToInt(Value);
            // Only the low byte is decoded. For example, 0x47 gives 4*10 + 7 = 47; higher bits are
            // ignored, and nibbles above 9 are not checked.
            return new IntVal(((gVal >> 4) & 0xF) * 10 + (gVal & 0x0F));
        }

        public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            throw new NotImplementedException("ConvertBack method of BcdDataHandler is not supported.");
        }
    }
}
