/*
 * Chains the conversions described by a list of handler XML elements into one IDataHandler. Each
 * call walks the list, builds a handler from each element according to its element name, and feeds
 * each handler's output into the next one. Convert runs the list from last to first and
 * ConvertBack from first to last. With elements [A, B], Convert yields A(B(v)) and ConvertBack
 * yields B'(A'(v)), so the two directions undo each other step by step.
 */
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    public class DataHandlerFactory : IDataHandler
    {
        /// <summary>
        /// Element order sets the chaining order in both directions; a null list makes both
        /// conversions return null instead of the input value.
        /// </summary>
        private List<XElement> _DataHandlersXmlList;

        public DataHandlerFactory(List<XElement> DataHandlersList)
        {
            _DataHandlersXmlList = DataHandlersList;
        }

        public Val Convert(Mem RemoteData, IFindControl ControlsHost, Val Value)
        {
            if (_DataHandlersXmlList == null)
                return null;

            // Applies conversions from the outside of the arrays
            Val returnVal = Value;
            // Reverse walk: the last element sees the incoming value first, and the first element
            // produces the final result.
            for (int i = _DataHandlersXmlList.Count - 1; i > -1; i--)
                returnVal = CreateDataHandler(_DataHandlersXmlList[i]).Convert(RemoteData, ControlsHost, returnVal);
            return returnVal;
        }

        public Val ConvertBack(Mem RemoteData, IFindControl ControlsHost, Val Value)
        {
            if (_DataHandlersXmlList == null)
                return null;
                
            // Applies conversions from the outside of the arrays
            Val returnVal = Value;
            for (int i = 0; i < _DataHandlersXmlList.Count; i++)
                returnVal = CreateDataHandler(_DataHandlersXmlList[i]).ConvertBack(RemoteData, ControlsHost, returnVal);
            return returnVal;
        }

        /// <summary>
        /// A new handler is built from its XML on every conversion call, so no handler keeps state
        /// between calls; a name not listed here gives null.
        /// </summary>
        private static IDataHandler CreateDataHandler(XElement DataHandlerXml)
        {
            switch(DataHandlerXml.Name.LocalName)
            {
                case "ValDataHandler":
                    return new ValDataHandler(DataHandlerXml);
                case "J1939SpnHandler":
                    return new J1939SpnDataHandler(DataHandlerXml);
                case "TriggerGroupDataHandler":
                    return new TriggerGroupDataHandler(DataHandlerXml);
                case "MemMapHandler":
                    return new MemMapDataHandler(DataHandlerXml);
                case "RoundToIntervalDataHandler":
                    return new RoundToIntervalDataHandler(DataHandlerXml);
                case "BcdDataHandler":
                    return new BcdDataHandler(DataHandlerXml);
                case "GainOffsetDataHandler":
                    return new GainOffsetDataHandler(DataHandlerXml);
                case "GeolocationMemDataHandler":
                    return new GeolocationMemDataHandler(DataHandlerXml);
            }
            return null;
        }
    }
}
