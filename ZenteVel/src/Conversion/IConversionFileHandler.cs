/*
 * Declares three readers that each take a conversion data stream and return its header, its
 * converters or its condition.
 */
using System.Collections.Generic;
using System.IO;

namespace ZenteVel.Conversion
{
    public interface IConversionFileHandler
    {
        ConversionXmlInfo GetHeader(Stream DataFile);

        List<ConvertMethodBase> GetConverters(Stream DataFile);

        ConversionCondition GetCondition(Stream DataFile);
    }
}
