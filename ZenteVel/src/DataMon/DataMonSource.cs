/*
 * Keeps a bounded, newest-first history of data frames shared between threads and renders the most
 * recent one on request. Add and GetViewAsString take the same lock, so inserting, pruning and
 * reading the head never interleave.
 */
using System.Collections.Generic;
using System.Threading;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;

namespace ZenteVel.DataMon
{
    public class DataMonSource : IDataMonSource
    {
        private readonly int _maxCapacity;
        private readonly IDataMonViewFactory _hmiFactory;
        private readonly object _linkedListLock = new object();
        /// <summary>
        /// Head is the newest frame and tail the oldest; only touched while _linkedListLock is
        /// held.
        /// </summary>
        private readonly LinkedList<DataFrame> _dataFrames = new LinkedList<DataFrame>();

        public DataMonSource(int maxCapacity, IDataMonViewFactory dataViewiewFactory)
        {
            _maxCapacity = maxCapacity;
            _hmiFactory = dataViewiewFactory;
        }
        public bool Add(DataFrame frame)
        {
            var rv = true;
            if (frame == null)
            {
                return false;
            }
            try
            {
                Monitor.Enter(_linkedListLock);
                _dataFrames.AddFirst(frame);
                // Prune drops at most one frame, which is enough because each Add grows the list
                // by one: with capacity 3, the fourth Add leaves 4 nodes and the oldest is
                // removed.
                Prune();
            }
            catch
            {
                return false;
            }
            finally
            {
                Monitor.Exit(_linkedListLock);
            }
            return rv;
        }

        private void Prune()
        {
            // With a capacity of zero, the frame just added is the only node, so it is removed at
            // once.
            if (_dataFrames.Count > _maxCapacity)
            {
                _dataFrames.RemoveLast();
            }
        }

        public string GetViewAsString()
        {
            IDataMonView master = null;
            try
            {
                Monitor.Enter(_linkedListLock);
                if (_dataFrames.Count > 0)
                {
                    master = _hmiFactory.CreateDataMonView(_dataFrames.First.Value);
                }
            }
            finally
            {
                Monitor.Exit(_linkedListLock);
            }

            // Rendering runs after the lock is released; null comes back when no frame has been
            // added.
            return master?.GetViewAsString();
        }

        public Val GetVal(PropertyId property)
        {
            return null;
        }
    }
}
