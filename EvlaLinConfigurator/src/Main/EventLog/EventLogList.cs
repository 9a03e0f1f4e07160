/*
 * Describes one event-log list: the data handlers that find its memory, the size of each item, the
 * range of item numbers it holds, the descriptor key for its items and the name shown as their
 * type. GetData returns the whole list region as bytes, and the handler slices single items out of
 * it.
 */
using System;
using System.Text;
using System.Collections.Generic;


using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.Culture;
using ZenteVel.DataHandlers;
using ZenteVel.EventLog;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;

using EvlaLinConfigurator;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.DataHandlers;


namespace EvlaLinConfigurator.Main.EventLog
{
    public class EventLogList
    {
        #region Fields

        private DataHandlerFactory _Data;
        private int _ItemSize;
        private int _StartingEventNum;
        private int _NumOfEvents;
        private string _EventType;
        private string _TypeName;

        #endregion

        #region Constructors

        public EventLogList(DataHandlerFactory Data, int ItemSize, int StartingEventNumber, int NumOfEvents, string EventType, string TypeName)
        {
            _Data = Data;
            _ItemSize = ItemSize;
            _StartingEventNum = StartingEventNumber;
            _NumOfEvents = NumOfEvents;
            _EventType = EventType;
            _TypeName = TypeName;
        }

        #endregion

        #region Properties

        public DataHandlerFactory Data { get { return _Data; } }
        public int ItemSize { get { return _ItemSize; } }
        public int StartingEventNum { get { return _StartingEventNum; } }
        public int NumOfEvents { get { return _NumOfEvents; } }
        public string EventType { get { return _EventType; } }
        public string TypeName { get { return _TypeName; } }

        #endregion

        #region Methods

        /// <summary>
        /// Gets all data for List.
        /// </summary>
        /// <param name="Data">The device log.</param>
        /// <returns>The list data as a byte array.</returns>
        public byte[] GetData(Mem Data)
        {
            // The data handlers turn the device memory into the list's bytes; the two null
            // arguments are passed unchanged to Convert.
            Val TempvalStore = _Data.Convert(Data, null, null);

            return ValConvert.ToByteArray(TempvalStore);
        }

        #endregion
    }
}
