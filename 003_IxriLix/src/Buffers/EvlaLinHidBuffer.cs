using System;
using System.Collections.Concurrent;
using System.Threading;
using IxriLix.Main.Logging;
using IxriLix.Support;
using Microsoft.Win32.SafeHandles;
using ZalnoRix.Buffers;
using ZenteVel.Logging;

namespace IxriLix.Buffers
{
    /// <summary>
    /// Buffer over one EvlaLin HID controller, opened by its device path. Each input report is
    /// queued as its 63 bytes without the report id, followed by one notify; each packet sent is
    /// written as one output report, report id 0 followed by the 31 bytes.
    /// </summary>
    public class EvlaLinHidBuffer : IBuffer
    {
        private const int INPUT_REPORT_LENGTH = 64;
        private const int OUTPUT_REPORT_LENGTH = 32;

        private readonly ConcurrentQueue<byte> _RecieveQueue = new ConcurrentQueue<byte>();
        /// <summary>
        /// Guards the handles, so a send never writes through a handle being closed.
        /// </summary>
        private readonly object _Lock = new object();
        private SafeFileHandle _ReadHandle;
        private SafeFileHandle _WriteHandle;
        private volatile Thread _ReadThread;
        private Action _Notifier;
        /// <summary>
        /// Set once an I/O error has been raised, so one lost connection is reported once.
        /// </summary>
        private int _ErrorRaised;

        public event EventHandler<IBufferErrorEventArgs> SendError;

        /// <summary>
        /// Opens the device path given in InitString; returns true on failure.
        /// </summary>
        public bool Init(string InitString)
        {
            CloseDevice();
            lock (_Lock)
            {
                // Reads and writes go through separate handles: on a handle without overlapped I/O
                // a write would otherwise wait for the pending read.
                _ReadHandle = OpenDevice(InitString, Kernal32.GENERIC_READ);
                _WriteHandle = OpenDevice(InitString, Kernal32.GENERIC_WRITE);
                if (_ReadHandle.IsInvalid || _WriteHandle.IsInvalid)
                {
                    RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinHidBuffer>Init: Cannot open {0}.", InitString);
                    _ReadHandle.Dispose();
                    _WriteHandle.Dispose();
                    _ReadHandle = null;
                    _WriteHandle = null;
                    return true;
                }
                ClearBuffer();
                _ErrorRaised = 0;
                _ReadThread = new Thread(ReadLoop);
                _ReadThread.IsBackground = true;
                _ReadThread.Name = "EvlaLinHidBuffer";
                _ReadThread.Start(_ReadHandle);
            }
            return false;
        }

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

        public BufPacketSendErr SendPacket(byte[] packet)
        {
            byte[] report = new byte[Math.Max(packet.Length + 1, OUTPUT_REPORT_LENGTH)];
            Array.Copy(packet, 0, report, 1, packet.Length);
            lock (_Lock)
            {
                if (_WriteHandle == null)
                {
                    return BufPacketSendErr.NotInit;
                }
                UInt32 written;
                if (Kernal32.WriteFile(_WriteHandle, report, (UInt32)report.Length, out written, IntPtr.Zero) && written == report.Length)
                {
                    return BufPacketSendErr.NoError;
                }
            }
            RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinHidBuffer>SendPacket: Write failed.");
            RaiseIoError();
            return BufPacketSendErr.IoError;
        }

        public void ClearBuffer()
        {
            byte b;
            while (_RecieveQueue.TryDequeue(out b))
            {
            }
        }

        private static SafeFileHandle OpenDevice(string DevicePath, UInt32 Access)
        {
            return Kernal32.CreateFile(DevicePath, Access, Kernal32.FILE_SHARE_READ | Kernal32.FILE_SHARE_WRITE, IntPtr.Zero,
                Kernal32.OPEN_EXISTING, 0, IntPtr.Zero);
        }

        private void CloseDevice()
        {
            Thread reader;
            lock (_Lock)
            {
                reader = _ReadThread;
                _ReadThread = null;
                if (_ReadHandle != null)
                {
                    // Releases the reader blocked in ReadFile; it then sees it is no longer current.
                    Kernal32.CancelIoEx(_ReadHandle, IntPtr.Zero);
                }
            }
            if (reader != null && reader != Thread.CurrentThread)
            {
                reader.Join(1000);
            }
            lock (_Lock)
            {
                if (_ReadHandle != null) _ReadHandle.Dispose();
                if (_WriteHandle != null) _WriteHandle.Dispose();
                _ReadHandle = null;
                _WriteHandle = null;
            }
        }

        private void ReadLoop(object Handle)
        {
            SafeFileHandle handle = (SafeFileHandle)Handle;
            byte[] report = new byte[INPUT_REPORT_LENGTH];
            while (true)
            {
                UInt32 read;
                bool ok = Kernal32.ReadFile(handle, report, (UInt32)report.Length, out read, IntPtr.Zero);
                if (_ReadThread != Thread.CurrentThread)
                {
                    return;
                }
                if (!ok || read == 0)
                {
                    RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinHidBuffer>ReadLoop: Read failed, the device is lost.");
                    RaiseIoError();
                    return;
                }
                // Byte 0 is the report id; the protocol sees the report from byte 1 on.
                for (int i = 1; i < read; i++)
                {
                    _RecieveQueue.Enqueue(report[i]);
                }
                _Notifier?.Invoke();
            }
        }

        private void RaiseIoError()
        {
            if (Interlocked.Exchange(ref _ErrorRaised, 1) == 0)
            {
                SendError?.Invoke(this, new IBufferErrorEventArgs(BufPacketSendErr.IoError));
            }
        }
    }
}
