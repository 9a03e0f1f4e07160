/*
 * Collects the converter actions needed to move settings from one configuration to another.
 * GetActions asks the manifest for conversion definitions whose memory map key matches the
 * target's memory map and opens each definition's stream. When the condition read from that stream
 * accepts the From/To pair, it appends the converters read from the same stream. All parsing goes
 * through one static IConversionFileHandler, which must be assigned via FileHandler before
 * GetActions or GetInfo runs.
 */
using System.Collections.Generic;
using System.IO;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Utility;
using ZenteVel.Package.Manifest;


namespace ZenteVel.Conversion
{
    public class ConversionMng
    {
        #region Fields (2) 

        /// <summary>
        /// Shared by every static member; it stays null until FileHandler is set.
        /// </summary>
        static private IConversionFileHandler _DataFileHandler;
        private string _Key;

        #endregion Fields 

        #region Methods (2) 
        // Public Methods (2) 

        public static List<ConvertMethodBase> GetActions(ConfigXmlInfo From, ConfigXmlInfo To)
        {
            // An empty list is returned rather than null when nothing applies, so callers can
            // iterate without a null check.
            List<ConvertMethodBase> Methods = new List<ConvertMethodBase>();

            if (ConfigManifestMng.Get().Conversions == null) return Methods;

            // Only the target's memory map selects definitions; the source side is left to each
            // definition's condition.
            List<ConversionManifestDef> FileDefs = ConfigManifestMng.Get().Conversions.FindAll(
                s => s.MemoryMapKey == To.MemoryMap);

            if (FileDefs.Count == 0) return Methods;

            foreach (ConversionManifestDef FileDef in FileDefs)
            {
                // Each definition's stream is disposed once its condition and converters have been
                // read.
                using (Stream strm = ConfigManifestMng.Get().GetConversionIo(FileDef.Key))
                {
                    // The result keeps manifest order, and only definitions whose condition passes
                    // contribute converters.
                    if (_DataFileHandler.GetCondition(strm).Check(From, To))
                    {
                        Methods.AddRange(_DataFileHandler.GetConverters(strm));
                    }
                }
            }

            return Methods;
        }

        public static IConversionFileHandler FileHandler
        {
            set
            {
                _DataFileHandler = value;
            }
        }

        #endregion Methods 

        #region Constructors (1) 

        private ConversionMng(string Key)
        {
            _Key = Key;
        }

        #endregion Constructors 

        #region Other Members (1) 

        public static ConversionXmlInfo GetInfo(Stream XmlStr)
        {
            return _DataFileHandler.GetHeader(XmlStr);
        }

        #endregion Other Members 
    }
}
