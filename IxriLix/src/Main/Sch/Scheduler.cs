using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using IxriLix.Device_Factory;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Sch.Library;
using IxriLix.Protocols;
using ZalnoRix.Main;
using ZenteVel;
using System.Threading;
using ZenteVel.Logging;
using IxriLix.Main.Logging;
using ZenteVel.Memory;

namespace IxriLix.Main.Sch
{
    /// <summary>
    /// Request Scheduler. Manages scheduling, queueing and prioritising.
    /// </summary>
    class Scheduler
    {
        /// <summary>
        /// One queue per priority; the index is the numeric value of PriorityEnum, and queue 0 is
        /// always served first.
        /// </summary>
        private ConcurrentQueue<Tracker>[] _CurrentQueue = new ConcurrentQueue<Tracker>[3];
        /// <summary>
        /// Count 1 means at least one tracker is queued, 0 means all three queues are empty; the
        /// maximum of 1 keeps it a flag rather than a counter.
        /// </summary>
        private System.Threading.SemaphoreSlim _SemQueueEmpty = new System.Threading.SemaphoreSlim(0, 1);
        /// <summary>
        /// Starts disabled so the scheduler thread blocks until DeviceAvailable is first raised.
        /// </summary>
        private bool _Disable = true;
        /// <summary>
        /// Count 1 lets the scheduler thread pass WaitUntilEnabled; count 0 stalls it until the
        /// device returns or the current request is cancelled.
        /// </summary>
        private System.Threading.SemaphoreSlim _SemDisabled = new System.Threading.SemaphoreSlim(0, 1);
        private Action<int, DataRequest, MessageUpdateType, PriorityEnum> _MsgRecievedCallback;
        private Tracker _CurrentTracker;
        private System.Threading.Thread _SchedulerThread;
        private ReadWriteRateControl _ReadWriteControl;
        private IProtocol _Protocol;
        private int _DeviceId;
        /// <summary>
        /// Guards every check-then-release or check-then-wait on the two semaphores, so that two
        /// threads cannot both release a semaphore whose maximum is 1.
        /// </summary>
        private object lockObject = new object();

        private int _LastProgress;
        /// <summary>
        /// Progress is raised only after it has risen by at least this many percent since the last
        /// event.
        /// </summary>
        private const int PROGRESS_PERCENT_INC_TO_EVENT = 10;

        /// <summary>
        /// Raised when progress has been updated
        /// </summary>
        internal event EventHandler Progress;

        /// <summary>
        /// Notify of an progress update
        /// </summary>
        private void OnProgressUpdate()
        {
            EventArgs e = new EventArgs();

            // Raise the event
            if (Progress != null)
            {
                Progress(this, e);
            }
        }

        /// <summary>
        /// Current percentage completion of request
        /// </summary>
        internal int CurrentProgress { get { return _LastProgress; } }
        /// <summary>
        /// Data request being processed
        /// </summary>
        internal DataRequest CurrentRequest { get { return _CurrentTracker.Request; } }
        
        /// <summary>
        /// Factory method to create a new schedule
        /// </summary>
        /// <param name="MsgRecievedCallback"></param>
        /// <param name="DeviceId"></param>
        /// <returns></returns>
        internal static Scheduler Create(int DeviceId, Action<int, DataRequest, MessageUpdateType, PriorityEnum>  MsgRecievedCallback, EventHandler ProgressHandler)
        {
            RcDLog.Logger.LogEvent(LogEventType.Debug, "Scheduler>Create: Started for Device {0}.", DeviceId);
            Scheduler retVal = new Scheduler();

            //Initialise.
            for (int i = 0; i < retVal._CurrentQueue.Length; i++)
            {
                retVal._CurrentQueue[i] = new ConcurrentQueue<Tracker>();
            }

            retVal._DeviceId = DeviceId;
            retVal._MsgRecievedCallback = MsgRecievedCallback;
            // The handler is attached before Init starts the thread, so the first progress step
            // cannot be missed.
            retVal.Progress += ProgressHandler;


            return retVal;
        }

        /// <summary>
        /// Intialise.
        /// </summary>
        /// <param name="Protocol"></param>
        /// <returns></returns>
        internal void Init(IProtocol Protocol)
        {
            RcDLog.Logger.LogEvent(LogEventType.Debug, "Scheduler>Setup started for Device {0}", _DeviceId);

            _Protocol = Protocol;
            _ReadWriteControl = new ReadWriteRateControl();
            // One dedicated background thread per device runs the loop; being a background thread,
            // it does not keep the process alive on exit.
            _SchedulerThread = new Thread(SchMainLoop);
            _SchedulerThread.IsBackground = true;
            _SchedulerThread.Priority = ThreadPriority.AboveNormal;
            _SchedulerThread.Name = "Sch_Device_" + this._DeviceId;
            _SchedulerThread.Start();
        }

        /// <summary>
        /// Stop.
        /// </summary>
        internal void Terminate()
        {
            RcDLog.Logger.LogEvent(LogEventType.Detail, "Scheduler>Terminate started for Device {0}", _DeviceId);

            // Listeners are dropped first, so that no progress event reaches the application after
            // termination.
            Progress = null;
            // Releases the scheduler thread if it is waiting for rate permission; that wait then
            // returns false and no packet is sent.
            _ReadWriteControl.Cancel();

            if (_Protocol != null)
            {
                _Protocol.Terminate();
                _Protocol = null;
            }
            this._Disable = true;

            // If we are sending the current tracked request, and the device has now been removed....
            if (_CurrentTracker != null)
            {
                _CurrentTracker.StartOver();
                _CurrentTracker = null;
            }
        }

        /// <summary>
        /// Add a new message to the queue
        /// </summary>
        internal void AddNewMessage(Tracker Track)
        {

            RcDLog.Logger.LogEvent(LogEventType.Detail, "Scheduler>AddToQueue started.");
            this.AddToQueue(Track);
        }

        //.................... Event handlers ...................

        /// <summary>
        /// Device has become available.
        /// </summary>
        public void DeviceAvailable()
        {
            RcDLog.Logger.LogEvent(LogEventType.Detail, "Scheduler>DeviceAvailable. Device {0}", _DeviceId);
            this.EnableSchduler();
        }

        /// <summary>
        /// Device has become not available.
        /// </summary>
        public void DeviceNotAvailable()
        {
            RcDLog.Logger.LogEvent(LogEventType.Detail, "Scheduler>DeviceNotAvailable. Device {0}", _DeviceId);
            this.DisableScheduler();
        }

        /// <summary>
        /// Controls the request sending process a separate thread.
        /// </summary>
        private void SchMainLoop()
        {
            // Never exits; the loop ends only when the process ends, since the thread is a
            // background thread.
            while (true)
            {
                DeviceController();
            }
        }

        /// <summary>
        /// One pass handles one step of the current request: one packet sent, or one completion
        /// reported.
        /// </summary>
        private void DeviceController()
        {
            // While device is not availble hold up the messaging....
            this.WaitUntilEnabled();

            // The pass works on its own reference to the tracker, because Terminate, on another
            // thread, clears _CurrentTracker while a packet may be in flight.
            Tracker track = _CurrentTracker;

            // Check if the request has been cancelled ...
            if (track != null)
            {
                if (track.CancelToken.IsCancellationRequested)
                {
                    SendMessageReply(track, Tracker.DsToSendEnum.Cancelled);
                    return;
                }
            }
            // WaitUntilEnabled also returns when a cancel token fires while the device is
            // disabled; this stops a send in that case.
            if (_Disable) return;

            // Get new message.
            _CurrentTracker = track = GetNextTrackerFromQueue();

            // Cancelling wakes a thread stalled in WaitUntilEnabled, so the cancellation is
            // reported without waiting for the device. A new registration is added on every pass
            // for the same token.
            track.CancelToken.Register(() =>
            {
                lock (lockObject)
                {
                    if (_SemDisabled.CurrentCount < 1)
                        _SemDisabled.Release();
                }
            });

            RequestTypeEnum reqType;
            MemSegment packetToSend;
            Tracker.DsToSendEnum status = track.GetNextMemSegmentToSend(out reqType, out packetToSend);

            switch (status)
            {
                case Tracker.DsToSendEnum.DsAvailable:
                    {
                        // Send the message
                        DataSegment DataRecieved = this.SendPacket(track, reqType, packetToSend);

                        ProgressUpdate(track);

                        // DFU & Reset are special cases....because device changes to different state and no longerreponds.
                        // Report all complete because we can not perform any more operations with current device.
                        if (track.Request.Type == RequestTypeEnum.ResetDevice || track.Request.Type == RequestTypeEnum.EnterDfu)
                        {
                            SendMessageReply(track, Tracker.DsToSendEnum.DsNotAvailable);
                            return;
                        }

                        // Store what has been recieved.
                        if (DataRecieved != null)
                        {
                            track.ProcessRecievedDataSegment(DataRecieved);
                        }
                        break;
                    }
                case Tracker.DsToSendEnum.DsNotAvailable:
                    {
                        // Request has completed.
                        this.SendMessageReply(track, Tracker.DsToSendEnum.DsNotAvailable);
                        break;
                    }
                case Tracker.DsToSendEnum.ExceededTries:
                    {
                        // All attempts have failed leaving an error.
                        this.SendMessageReply(track, Tracker.DsToSendEnum.ExceededTries);
                        break;
                    }
                case Tracker.DsToSendEnum.Cancelled:
                    {
                        // Request has been cancelled
                        this.SendMessageReply(track, Tracker.DsToSendEnum.ExceededTries);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Request has finished. Send reply.
        /// </summary>
        private void SendMessageReply(Tracker Track, Tracker.DsToSendEnum Status)
        {
            RcDLog.Logger.LogEvent(LogEventType.Detail, "Scheduler>SendMessageReply: start.");

            // DsNotAvailable means every segment has finished; every other status is reported as
            // an error.
            if (Status == Tracker.DsToSendEnum.DsNotAvailable)
            {
                ProcessMessageEvent(Track.Request, MessageUpdateType.Success);
            }
            else
            {
                ProcessMessageEvent(Track.Request, MessageUpdateType.Error);
            }

            // Removes the head of the queue for this priority, which is the tracker that was
            // peeked. This relies on no higher-priority request having been queued while this one
            // was running.
            RemoveFromQueue(Track.Request.Priority);
            _CurrentTracker = null;
            RcDLog.Logger.LogEvent(LogEventType.Detail, "Scheduler>SendMessageReply: end.");
        }

        /// <summary>
        /// Send a Read, Read-Verify or Write packet
        /// </summary>
        private DataSegment SendPacket(Tracker Track, RequestTypeEnum ReadWriteAction, MemSegment msToSend)
        {
            System.Threading.Tasks.Task<bool> permissionTask =
                _ReadWriteControl.GetReadWritePermission(ToReadWriteType(Track.Request.Type, ReadWriteAction), msToSend == null ? 0 : msToSend.Data.Length);

            // Wait for permission
            permissionTask.Wait();
            // False means Cancel was called while waiting, usually because the device went away.
            if (permissionTask.Result == false)
            {
                // Abort requested
                return null;
            }

            // Terminate, on another thread, may have cleared the protocol during the wait.
            IProtocol protocol = _Protocol;
            if (protocol == null)
            {
                return null;
            }

            Task<PacketError> SendTask = protocol.SendPacket(ReadWriteAction, msToSend);

            // Wait until complete,
            SendTask.Wait();

            if (SendTask.Result == PacketError.Ok)
            {
                // Return response
                return protocol.GetData();
            }
            else
            {
                // Return response
                return null;
            }
        }

        /// <summary>
        /// Adds the message to the correct queue.
        /// </summary>
        private void AddToQueue(Tracker track)
        {
            // The queue index comes straight from the priority value, so PriorityEnum values must
            // stay within 0 to 2.
            _CurrentQueue[(int)track.Request.Priority].Enqueue(track);

            lock (lockObject)
            {
                // The lock stops another thread from releasing between this check and the release,
                // which would exceed the maximum count of 1.
                if (_SemQueueEmpty.CurrentCount != 1)
                {
                    _SemQueueEmpty.Release();
                }
            }
        }

        /// <summary>
        /// Gets the next request depending upon priority.
        /// </summary>
        private Tracker GetNextTrackerFromQueue()
        {
            Tracker t = null;

            // Waiting and then releasing straight away lets the thread pass while the flag stays
            // set for the next call; it blocks only while every queue is empty.
            _SemQueueEmpty.Wait();
            lock (lockObject)
            {
                if (_SemQueueEmpty.CurrentCount == 0)
                    _SemQueueEmpty.Release();
            }

            // Strict priority: a lower queue is served only when every higher queue is empty, so a
            // steady stream of high-priority work can starve the lower queues.
            if (!_CurrentQueue[(int)PriorityEnum.Driver].IsEmpty)
            {
                if (!_CurrentQueue[(int)PriorityEnum.Driver].TryPeek(out t))
                    t = null;
                return t;
            }
            if (!_CurrentQueue[(int)PriorityEnum.Normal].IsEmpty)
            {
                if (!_CurrentQueue[(int)PriorityEnum.Normal].TryPeek(out t))
                    t = null;
                return t;
            }
            if (!_CurrentQueue[(int)PriorityEnum.Low].IsEmpty)
            {
                if (!_CurrentQueue[(int)PriorityEnum.Low].TryPeek(out t))
                    t = null;
                return t;
            }
            // Reached only if another thread empties a queue between the check and the peek.
            return null;
        }

        /// <summary>
        /// Executed when messaging has completed.
        /// </summary>
        private void RemoveFromQueue(PriorityEnum MessagePriority)
        {
            Tracker t;
            _CurrentQueue[(int)MessagePriority].TryDequeue(out t);

            lock (lockObject)
            {
                // The flag is cleared only when all three queues are empty, so the next
                // GetNextTrackerFromQueue blocks.
                if (_CurrentQueue[(int)PriorityEnum.Driver].IsEmpty && _CurrentQueue[(int)PriorityEnum.Normal].IsEmpty && _CurrentQueue[(int)PriorityEnum.Low].IsEmpty)
                {
                    if (_SemQueueEmpty.CurrentCount != 0)
                    {
                        _SemQueueEmpty.Wait();
                    }
                }
            }
        }

        /// <summary>
        /// Device is now available and messages can be sent.
        /// </summary>
        private void EnableSchduler()
        {
            lock (lockObject)
            {
                this._Disable = false;
                if (_SemDisabled.CurrentCount == 0)
                {
                    _SemDisabled.Release();
                }
            }

            // Notify on enabled
            NotifyOnEnabled();
        }

        /// <summary>
        /// Notify messages about device is about to become available
        /// </summary>
        private void NotifyOnEnabled()
        {
            // Give warning 
            foreach (Tracker tracker in _CurrentQueue[(int)PriorityEnum.Low])
            {
                ProcessMessageEvent(tracker.Request, MessageUpdateType.Resumed);
            }
        }

        /// <summary>
        /// Device is unavailable no time to send critical messages of the device section.
        /// </summary>
        private void DisableScheduler()
        {
            lock (lockObject)
            {
                if (_SemDisabled.CurrentCount == 1)
                {
                    // Taking the only count makes the next WaitUntilEnabled block.
                    _SemDisabled.Wait();
                }
                this._Disable = true;
            }

            if (this._CurrentTracker != null)
            {
                // Stops any packet in flight and any pending rate wait, so the scheduler thread
                // returns quickly from SendPacket.
                this._Protocol.CancelPacket();
                this._ReadWriteControl.Cancel();
            }

            // In the middle of something, give warning
            NotifyOnDisabled();
        }

        /// <summary>
        /// Notify messages that device is about to become unavailable
        /// </summary>
        private void NotifyOnDisabled()
        {
            // Give warning 
            foreach (Tracker tracker in _CurrentQueue[(int)PriorityEnum.Low])
            {
                ProcessMessageEvent(tracker.Request, MessageUpdateType.Paused);
            }
        }

        /// <summary>
        /// Wait until device is available, i.e. access enabled.
        /// </summary>
        private void WaitUntilEnabled()
        {
            // if device is not available we want to stall on this.
            lock (lockObject)
            {
                // Covers the case where the device was disabled but the count is still 1, so the
                // wait that follows does block.
                if (this._Disable && _SemDisabled.CurrentCount == 1)
                {
                    _SemDisabled.Wait();
                }
            }

            // Some levels of delays are anticipated within the device communication. Stop the request thread until device is available 
            _SemDisabled.Wait();

            lock (lockObject)
            {
                if (_SemDisabled.CurrentCount == 0)
                {
                    // Puts back the count just taken, so later passes run freely while the
                    // scheduler stays enabled.
                    _SemDisabled.Release();
                }
            }
        }

        /// <summary>
        /// Processes the event to notify appplication of request completion
        /// </summary>
        private void ProcessMessageEvent(DataRequest Dr, MessageUpdateType UpdateType)
        {
            // Call the callback.
            this._MsgRecievedCallback(this._DeviceId, Dr, UpdateType, Dr.Priority);

            // Operation has completed so clear the progress
            if (UpdateType == MessageUpdateType.Success || UpdateType == MessageUpdateType.Error)
            {
                // Resets the progress baseline so the next request raises events again from 10 %.
                _LastProgress = 0;
            }
        }

        /// <summary>
        /// ToReadWriteType.
        /// </summary>
        private ReadWriteType ToReadWriteType(RequestTypeEnum Type, RequestTypeEnum DsType)
        {
            // A read segment sent for a write request is a verify read and is paced as ReadVerify.
            // Any type other than read or write is paced as a read.
            if (DsType == RequestTypeEnum.ReadMem)
            {
                if (Type == RequestTypeEnum.ReadMem)
                    return ReadWriteType.Read;
                else
                    return ReadWriteType.ReadVerify;
            }
            else if(DsType == RequestTypeEnum.WriteMem)
            {
                return ReadWriteType.Write;
            }
            else
            {
                return ReadWriteType.Read;
            }
        }

        /// <summary>
        /// Check if we need to notify of progress
        /// </summary>
        private void ProgressUpdate(Tracker Track)
        {
            byte ProgressPercent = Track.GetPercentCompletion();

            // Only notify of progress after a certain amount to prevent too much intacration with application side threads. 
            if (ProgressPercent - _LastProgress >= PROGRESS_PERCENT_INC_TO_EVENT)
            {
                _LastProgress = ProgressPercent;
                this.OnProgressUpdate();
            }
        }
    }
}
