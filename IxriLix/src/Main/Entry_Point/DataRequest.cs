/*
 * Holds one request for the scheduler: a device id, a request type, a priority that starts as
 * Normal, and a Mem of data, each readable and settable through properties. Each constructor takes
 * a unique id from a static counter shared by all instances. ToString sums up these fields.
 */
using System;
using System.Linq;
using ZenteVel;
using ZenteVel.Memory;

namespace IxriLix.Main.Entry_Point
{
    /// <summary>
    /// Contains details for each request to be passed, stored, manipulated and transmitted by Scheduler. 
    /// </summary>
    public class DataRequest
    {
        private int _UniqueId;
        private RequestTypeEnum _Type;
        private PriorityEnum _Priority = PriorityEnum.Normal;
        private int _DeviceId;
        private Mem _DataToStore;

        /// <summary>
        /// The next id to hand out. It starts at 1 and is shared by every instance.
        /// </summary>
        private static int _NextId = 1;

        public DataRequest()
        {
            PrivateInit();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DataRequest(int DeviceId, RequestTypeEnum Type, Mem Data)
        {
            _DeviceId = DeviceId;
            _Type = Type;
            _DataToStore = Data;
            PrivateInit();
        }


        //................. Public proeprties.....................

        public int GetId { get { return this._UniqueId; } }

        public RequestTypeEnum Type
        {
            get
            {
                return _Type;
            }
            set
            {
                _Type = value;
            }
        }

        public PriorityEnum Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        public int Device
        {
            get { return _DeviceId; }
            set { this._DeviceId = value; }
        }

        public Mem Data
        {
            get { return _DataToStore; }
            set { this._DataToStore = value; }
        }

        // Initialise
        private void PrivateInit()
        {
            // Each instance takes the current counter value and then advances it. For example, the
            // first request created gets id 1 and the second gets id 2.
            _UniqueId = _NextId;
            _NextId++;
        }

        /// <summary>
        /// Returns as much info about the data request as possible
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // When the data is null, the segment count is reported as 0 instead of calling Count.
            return "DataRequest: " + "DeviceId=" + _DeviceId.ToString() + ", Type=" + _Type.ToString() + ", Priority="
                + _Priority.ToString() + ", NumOfDataSegments=" + (_DataToStore == null ? 0 : _DataToStore.Count()).ToString();
        }
    }
}
