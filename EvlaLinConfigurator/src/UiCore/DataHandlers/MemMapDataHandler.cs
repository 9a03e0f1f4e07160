using System;
using System.Xml.Linq;
using ZalnoRix.Main;
using ZenteVel.Memory;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigMng;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    /// <summary>
    /// The data handler which is in charge of transforming the results of processing
    /// a memory map into a ByteArrayVal which could be used for other data handlers.
    /// </summary>
    public class MemMapDataHandler : IDataHandler
    {
        #region Fields

        /// <summary>
        /// The XML node with the configuration information for the data handler.
        /// </summary>
        private XElement _ConfigXml;
        #endregion

        #region Constructors

        /// <summary>
        /// The default constructor which accepts an XML node with the configuration
        /// information for the memory map data handler.
        /// </summary>
        /// <param name="ConfigInfo">The XML node with the configuration information
        /// for the data handler.</param>
        public MemMapDataHandler(XElement ConfigInfo)
        {
            // Only the reference is kept; DataSource and MemoryMap are read from it on every
            // Convert call.
            _ConfigXml = ConfigInfo;
        }
        #endregion

        #region IConversion Members
        /// <summary>
        /// The data handler for using memory maps as integrator in data handlers sequences.
        /// </summary>
        /// <param name="ExternalDs">The external data segment. This is for data handlers
        /// which use complex operations, such as by example a CRC calculation on which
        /// it is necessary to use extra data.</param>
        /// <param name="ExternalHost">The UI host, which can be necessary for complex data handlers
        /// that use UI controls.</param>
        /// <param name="Value">The input value on which to apply the conversion.</param>
        /// <returns>The ByteArrayVal with the bytes read and the success indicator.</returns>
        public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            /*
             * This handler solves data handler sequences problems that may appear when memory
             * map handler are used as lead data handlers in sequences. The intention behind
             * this structure is to use the memory map as a lead data handler for holding different
             * brench of handlers. This handler retrieves data from the configurator memory map
             * in order to fulfill data handlers sequences when they rely on memory maps.
             */
            string Source = ConfigSource.GetAttribute(_ConfigXml, "DataSource");
            // A "Local" source swaps the passed-in segment for a new one built only from the input
            // bytes, so the memory map reads from Value and never from the caller's data.
            if (Source == "Local")
            {
                ExternalDs = new Mem();
                ExternalDs.AddRange(DataSegment.Create(ValConvert.ToByteArray(Value)));
            }

            byte[] data;
            // The success flag from the read goes along with the bytes, so later handlers can tell
            // a failed read apart from real data.
            bool success = MemMapHelper.GetByteArrayForRead(
                new MemMapXmlSource(_ConfigXml.Element("MemoryMap")), ExternalDs, out data);
            return new ByteArrayVal(data, success);
        }

        /// <summary>
        /// Reverse conversion is not performed for memory map data handlers.
        /// </summary>
        /// <returns>The input val unchanged.</returns>
        public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // This is a pass-through on purpose; writing through the memory map is not done here.
            return Value;
        }
        #endregion
    }
}
