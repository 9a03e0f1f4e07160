// Stand-in for the FTDI vendor's managed D2XX wrapper: the simulated GSC400 controllers behind it, which speak the device side of GSC400Com's framed protocol over their memory. Only tests (and the DeviceStack stand-in's device list) call this class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FTD2XX_NET
{
    /// <summary>
    /// The GSC400 controllers on the simulated cable, each behind an FTDI USB-serial chip
    /// (VID 0403, PID 6001) with its own serial number.
    /// </summary>
    public static class SimulatedGsc400
    {
        public const int Vid = 0x0403;
        public const int Pid = 0x6001;

        private static readonly List<Controller> _Plugged = new List<Controller>();

        /// <summary>
        /// Plugs a controller with blank (0xFF) settings memory holding its identity where the
        /// program reads it: hardware version at 0..1, firmware major/minor at 2..3, the serial's
        /// decimal digits at 10..16 (right-aligned, 0xFF before them) and the firmware revision at
        /// 0x3FE0.
        /// </summary>
        public static Controller Plug(string SerialNumber, byte HwMajor, byte HwMinor, byte FwMajor, byte FwMinor, byte FwRevision, string DeviceSerial)
        {
            var device = new Controller(SerialNumber);
            byte[] mem = device.Memory;
            mem[0] = HwMajor;
            mem[1] = HwMinor;
            mem[2] = FwMajor;
            mem[3] = FwMinor;
            mem[0x3FE0] = FwRevision;
            for (int i = 0; i < DeviceSerial.Length && i < 7; i++)
            {
                mem[16 - i] = (byte)(DeviceSerial[DeviceSerial.Length - 1 - i] - '0');
            }
            lock (_Plugged)
            {
                _Plugged.RemoveAll(d => d.SerialNumber == SerialNumber);
                _Plugged.Add(device);
            }
            return device;
        }

        /// <summary>
        /// Pulls the cable: an open handle then fails with I/O errors.
        /// </summary>
        public static void Unplug(string SerialNumber)
        {
            lock (_Plugged)
            {
                foreach (var device in _Plugged.Where(d => d.SerialNumber == SerialNumber).ToList())
                {
                    _Plugged.Remove(device);
                    device.Remove();
                }
            }
        }

        /// <summary>
        /// The plugged controllers, in plug order.
        /// </summary>
        public static Controller[] List()
        {
            lock (_Plugged) return _Plugged.ToArray();
        }

        internal static Controller Find(string SerialNumber)
        {
            lock (_Plugged) return _Plugged.FirstOrDefault(d => d.SerialNumber == SerialNumber);
        }

        /// <summary>
        /// One GSC400: 16 KiB of settings memory and a 44-byte data block, reached through a 9600
        /// baud 8N1 UART. Bytes sent with other line settings arrive garbled and are lost.
        /// </summary>
        public class Controller
        {
            private const byte STA_STO = 0xC0;
            private const byte ESC = 0xDB;
            private const byte ESC_END = 0xDC;
            private const byte ESC_ESC = 0xDD;
            private const uint DEVICE_BAUD = 9600;
            private const int DEVICE_FRAMING = 8;

            public readonly string SerialNumber;
            /// <summary>
            /// Settings memory, read with command 0x04 and written with 0x5A.
            /// </summary>
            public readonly byte[] Memory = Enumerable.Repeat((byte)0xFF, 0x4000).ToArray();
            /// <summary>
            /// The block answered to command 0x10.
            /// </summary>
            public readonly byte[] Data = new byte[44];

            internal uint BaudRate = DEVICE_BAUD;
            internal int Framing = DEVICE_FRAMING;
            internal uint ReadTimeout;

            private readonly object _Lock = new object();
            private readonly Queue<byte> _Rx = new Queue<byte>();
            private readonly List<byte> _Frame = new List<byte>();
            private bool _InFrame;
            private bool _Escaped;
            private bool _Open;
            private bool _Present = true;

            internal Controller(string Serial)
            {
                SerialNumber = Serial;
            }

            internal bool Present
            {
                get { lock (_Lock) return _Present; }
            }

            internal bool Open()
            {
                lock (_Lock)
                {
                    if (_Open || !_Present) return false;
                    _Open = true;
                    BaudRate = DEVICE_BAUD;
                    Framing = DEVICE_FRAMING;
                    ReadTimeout = 0;
                    _Rx.Clear();
                    return true;
                }
            }

            internal void Close()
            {
                lock (_Lock)
                {
                    _Open = false;
                    Monitor.PulseAll(_Lock);
                }
            }

            internal void Remove()
            {
                lock (_Lock)
                {
                    _Present = false;
                    Monitor.PulseAll(_Lock);
                }
            }

            internal int RxCount
            {
                get { lock (_Lock) return _Rx.Count; }
            }

            internal void PurgeRx()
            {
                lock (_Lock) _Rx.Clear();
            }

            /// <summary>
            /// Waits until Count bytes have come or the read timeout ends; false once the device
            /// is gone or the handle closed.
            /// </summary>
            internal bool Read(byte[] Buffer, int Count, out int Read)
            {
                Read = 0;
                DateTime end = ReadTimeout == 0 ? DateTime.MaxValue : DateTime.UtcNow.AddMilliseconds(ReadTimeout);
                lock (_Lock)
                {
                    while (true)
                    {
                        while (Read < Count && _Rx.Count > 0) Buffer[Read++] = _Rx.Dequeue();
                        if (!_Present || !_Open) return false;
                        if (Read == Count) return true;
                        TimeSpan left = end == DateTime.MaxValue ? TimeSpan.FromMilliseconds(100) : end - DateTime.UtcNow;
                        if (left <= TimeSpan.Zero) return true;
                        Monitor.Wait(_Lock, left < TimeSpan.FromMilliseconds(100) ? left : TimeSpan.FromMilliseconds(100));
                    }
                }
            }

            /// <summary>
            /// The device's UART receiver: unstuffs frames between 0xC0 delimiters and answers
            /// each valid one.
            /// </summary>
            internal void Write(byte[] Bytes, int Count)
            {
                lock (_Lock)
                {
                    if (BaudRate != DEVICE_BAUD || Framing != DEVICE_FRAMING) return;
                    for (int i = 0; i < Count; i++)
                    {
                        byte b = Bytes[i];
                        if (b == STA_STO)
                        {
                            // Back-to-back delimiters: the byte that ends a frame also opens the
                            // next one.
                            if (_InFrame && _Frame.Count > 0) Answer(_Frame.ToArray());
                            _InFrame = true;
                            _Escaped = false;
                            _Frame.Clear();
                        }
                        else if (_InFrame && _Escaped)
                        {
                            _Escaped = false;
                            if (b == ESC_END) _Frame.Add(STA_STO);
                            else if (b == ESC_ESC) _Frame.Add(ESC);
                            else _InFrame = false;
                        }
                        else if (_InFrame && b == ESC) _Escaped = true;
                        else if (_InFrame) _Frame.Add(b);
                    }
                }
            }

            /// <summary>
            /// Frame: command, length N, address high, address low, N data bytes, checksum (sum of
            /// the bytes before it). Frames with a bad length, checksum or range get no answer.
            /// </summary>
            private void Answer(byte[] Frame)
            {
                if (Frame.Length < 5 || Frame[1] != Frame.Length - 5) return;
                if (Frame[Frame.Length - 1] != Checksum(Frame, Frame.Length - 1)) return;
                int address = Frame[2] * 256 + Frame[3];
                byte[] reply;
                switch (Frame[0])
                {
                    case 0x04:
                        if (Frame[1] != 1 || address + Frame[4] > Memory.Length) return;
                        reply = Build(0x04, Frame[2], Frame[3], Memory.Skip(address).Take(Frame[4]).ToArray());
                        break;
                    case 0x5A:
                        if (address + Frame[1] > Memory.Length) return;
                        Array.Copy(Frame, 4, Memory, address, Frame[1]);
                        reply = Frame;
                        break;
                    case 0x10:
                        reply = Build(0x10, 0, 0, Data.ToArray());
                        break;
                    default:
                        return;
                }
                Send(Stuff(reply));
            }

            private static byte[] Build(byte Command, byte AddressHigh, byte AddressLow, byte[] Data)
            {
                var frame = new List<byte> { Command, (byte)Data.Length, AddressHigh, AddressLow };
                frame.AddRange(Data);
                frame.Add(Checksum(frame.ToArray(), frame.Count));
                return frame.ToArray();
            }

            private static byte Checksum(byte[] Frame, int Count)
            {
                int sum = 0;
                for (int i = 0; i < Count; i++) sum += Frame[i];
                return (byte)(sum % 256);
            }

            private static byte[] Stuff(byte[] Frame)
            {
                var stuffed = new List<byte> { STA_STO };
                foreach (byte b in Frame)
                {
                    if (b == STA_STO) stuffed.AddRange(new[] { ESC, ESC_END });
                    else if (b == ESC) stuffed.AddRange(new[] { ESC, ESC_ESC });
                    else stuffed.Add(b);
                }
                stuffed.Add(STA_STO);
                return stuffed.ToArray();
            }

            /// <summary>
            /// The answer reaches the host after 2 ms of processing and its time on the wire (10
            /// bits a byte).
            /// </summary>
            private void Send(byte[] Bytes)
            {
                int delay = 2 + (int)(Bytes.Length * 10 * 1000 / DEVICE_BAUD);
                Task.Delay(delay).ContinueWith(t =>
                {
                    lock (_Lock)
                    {
                        if (!_Present || !_Open) return;
                        foreach (byte b in Bytes) _Rx.Enqueue(b);
                        Monitor.PulseAll(_Lock);
                    }
                });
            }
        }
    }
}
