using System;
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
    public class EvlaLinHidBuffer : ReaderThreadBuffer
    {
        private const int INPUT_REPORT_LENGTH = 64;
        private const int OUTPUT_REPORT_LENGTH = 32;

        private SafeFileHandle _ReadHandle;
        private SafeFileHandle _WriteHandle;

        /// <summary>
        /// Opens the device path given in InitString; returns true on failure.
        /// </summary>
        public override bool Init(string InitString)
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
                StartReader(ReadLoop, _ReadHandle, "EvlaLinHidBuffer");
            }
            return false;
        }

        public override BufPacketSendErr SendPacket(byte[] packet)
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

        private static SafeFileHandle OpenDevice(string DevicePath, UInt32 Access)
        {
            return Kernal32.CreateFile(DevicePath, Access, Kernal32.FILE_SHARE_READ | Kernal32.FILE_SHARE_WRITE, IntPtr.Zero,
                Kernal32.OPEN_EXISTING, 0, IntPtr.Zero);
        }

        protected override void ReleaseReader()
        {
            if (_ReadHandle != null)
            {
                // Releases the reader blocked in ReadFile; it then sees it is no longer current.
                Kernal32.CancelIoEx(_ReadHandle, IntPtr.Zero);
            }
        }

        protected override void CloseDevice()
        {
            StopReader();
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
                Received(report, 1, (int)read - 1);
            }
        }    }
}
