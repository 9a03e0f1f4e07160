/*
 * Holds the data points of one event log entry as a list of title, dynamic flag and value triples,
 * looked up by title with a linear scan.
 */
using System.Collections.Generic;

namespace ZenteVel.EventLog
{
    public class EventLogListItem
    {
        private List<EventLogItemDataPoint> _Data = new List<EventLogItemDataPoint>();
        private string _ListTypeCulture;

        public EventLogListItem()
        { }

        public string ListTypeCulture
        {
            get { return _ListTypeCulture; }
            set { _ListTypeCulture = value; }
        }

        public void Add(EventLogItemDataPoint DataPoint)
        {
            _Data.Add(DataPoint);
        }

        /// <summary>
        /// With duplicate titles, the first point added wins; a missing title gives null, as does a
        /// matching point whose value is null.
        /// </summary>
        public string GetData(string Title)
        {
            foreach (EventLogItemDataPoint item in _Data)
            {
                if (item._Title == Title)
                {
                    return item._Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetData, but returns the point itself, so the caller can change its
        /// public fields.
        /// </summary>
        public EventLogItemDataPoint Find(string Title)
        {
            foreach (EventLogItemDataPoint item in _Data)
            {
                if (item._Title == Title)
                {
                    return item;
                }
            }
            return null;
        }
    }

    public class EventLogItemDataPoint
    {

        public string _Title;
        public bool _IsDynamic;
        public string _Value;

        public EventLogItemDataPoint(string Title, bool IsDynamic, string Value)
        {
            _Title = Title;
            _IsDynamic = IsDynamic;
            _Value = Value;
        }
    }
}
