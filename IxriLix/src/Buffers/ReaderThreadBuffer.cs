using System;
using System.Collections.Concurrent;
using System.Threading;
using ZalnoRix.Buffers;

namespace IxriLix.Buffers
{
    /// <summary>
    /// What the device buffers share: a reader thread that queues the bytes it reads and notifies
    /// once per batch, the receive queue, and one SendError per lost connection.
    /// </summary>
    public abstract class ReaderThreadBuffer : IBuffer
    {
        protected readonly ConcurrentQueue<byte> _RecieveQueue = new ConcurrentQueue<byte>();
        /// <summary>
        /// Guards the device, so a send never writes to a device being closed.
        /// </summary>
        protected readonly object _Lock = new object();
        /// <summary>
        /// The current reader; a reader that is no longer current returns.
        /// </summary>
        protected volatile Thread _ReadThread;
        private Action _Notifier;
        /// <summary>
        /// Set once an I/O error has been raised, so one lost connection is reported once.
        /// </summary>
        private int _ErrorRaised;

        public event EventHandler<IBufferErrorEventArgs> SendError;

        public abstract bool Init(string InitString);

        public abstract BufPacketSendErr SendPacket(byte[] packet);

        /// <summary>
        /// Closes the device and drops every SendError subscriber. Safe to call more than once;
        /// Init may be called again afterwards.
        /// </summary>
        public void Terminate()
        {
            CloseDevice();
            SendError = null;
        }

        public void SetNotifyAction(Action Notifier)
        {
            _Notifier = Notifier;
        }

        public bool GetByte(out byte oneByte)
        {
            return _RecieveQueue.TryDequeue(out oneByte);
        }

        public int GetNumOfBytesInRxBuffer()
        {
            return _RecieveQueue.Count;
        }

        public void ClearBuffer()
        {
            byte b;
            while (_RecieveQueue.TryDequeue(out b))
            {
            }
        }

        protected abstract void CloseDevice();

        /// <summary>
        /// Starts a new reader on the opened device; called under _Lock.
        /// </summary>
        protected void StartReader(ParameterizedThreadStart ReadLoop, object Device, string Name)
        {
            ClearBuffer();
            _ErrorRaised = 0;
            _ReadThread = new Thread(ReadLoop);
            _ReadThread.IsBackground = true;
            _ReadThread.Name = Name;
            _ReadThread.Start(Device);
        }

        /// <summary>
        /// Makes the reader no longer current, lets ReleaseReader wake it, and waits for it.
        /// </summary>
        protected void StopReader()
        {
            Thread reader;
            lock (_Lock)
            {
                reader = _ReadThread;
                _ReadThread = null;
                ReleaseReader();
            }
            if (reader != null && reader != Thread.CurrentThread)
            {
                reader.Join(1000);
            }
        }

        /// <summary>
        /// Wakes a reader blocked on the device; called under _Lock. A reader that returns
        /// within its own timeout needs nothing.
        /// </summary>
        protected virtual void ReleaseReader()
        {
        }

        protected void Received(byte[] Bytes, int Start, int Count)
        {
            for (int i = Start; i < Start + Count; i++)
            {
                _RecieveQueue.Enqueue(Bytes[i]);
            }
            _Notifier?.Invoke();
        }

        protected void RaiseIoError()
        {
            if (Interlocked.Exchange(ref _ErrorRaised, 1) == 0)
            {
                SendError?.Invoke(this, new IBufferErrorEventArgs(BufPacketSendErr.IoError));
            }
        }
    }
}
