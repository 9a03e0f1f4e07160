// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): the simulated EvlaLin HID controllers and their DFU bootloader on the cable. Only tests call SimulatedDevices; the SetupApi, Hid, Kernal32 and DfuInterop stand-ins answer from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// The EvlaLin HID controllers on the simulated cable. A controller runs its application as a
    /// HID device (VID 0483, its own PID) or, after the enter-DFU test command, its DFU bootloader
    /// (VID 0483, PID DF11) until a DFU leave request.
    /// </summary>
    public static class SimulatedDevices
    {
        public const int Vid = 0x0483;
        public const int DfuPid = 0xDF11;
        /// <summary>
        /// The HID controllers whose identity is kept in the backup domain (TgPro layout).
        /// </summary>
        private static readonly int[] TgProPids = { 0x600, 0x601, 0x602, 0x200 };
        private const int REPLY_DELAY_MS = 5;
        private const int DETACH_DELAY_MS = 50;
        private const int ENUMERATE_DELAY_MS = 300;

        /// <summary>
        /// One lock for the whole simulated stack; readers wait on it for reports.
        /// </summary>
        internal static readonly object Lock = new object();
        private static readonly List<HidController> _Plugged = new List<HidController>();
        private static readonly Dictionary<long, Session> _Sessions = new Dictionary<long, Session>();
        private static long _NextHandle = 0x5EED0000;

        /// <summary>
        /// Plugs a controller whose identity sits where ReadyCom reads it: for the TgPro PIDs
        /// (0x600-0x602, 0x200) ASCII hardware and firmware versions at 16 and 32 and the serial
        /// (LE int32) at 96 of the backup domain; for the others hardware version at 0..1,
        /// firmware version at 4..6 and the serial's decimal digits at 10..16 of the EEPROM. The
        /// HID serial string is Serial, the HID version number the firmware major.minor in BCD.
        /// </summary>
        public static HidController PlugHid(int Pid, int Serial, byte HwMajor, byte HwMinor, byte FwMajor, byte FwMinor, byte FwRevision)
        {
            var c = new HidController(Pid, Serial, FwMajor, FwMinor);
            if (TgProPids.Contains(Pid))
            {
                WriteAscii(c.BackupDomain, 16, HwMajor + "." + HwMinor.ToString("00"));
                WriteAscii(c.BackupDomain, 32, FwMajor + "." + FwMinor + "." + FwRevision);
                BitConverter.GetBytes(Serial).CopyTo(c.BackupDomain, 96);
            }
            else
            {
                c.Eeprom[0] = HwMajor;
                c.Eeprom[1] = HwMinor;
                c.Eeprom[4] = FwMajor;
                c.Eeprom[5] = FwMinor;
                c.Eeprom[6] = FwRevision;
                string digits = Serial.ToString();
                for (int i = 0; i < digits.Length && i < 7; i++) c.Eeprom[16 - i] = (byte)(digits[digits.Length - 1 - i] - '0');
            }
            lock (Lock) _Plugged.Add(c);
            c.StartLiveData();
            return c;
        }

        /// <summary>
        /// Pulls the cable: open handles fail from then on.
        /// </summary>
        public static void Unplug(HidController Controller)
        {
            lock (Lock)
            {
                _Plugged.Remove(Controller);
                Controller.Plugged = false;
                Controller.Detach();
            }
            Controller.StopLiveData();
        }

        internal static List<HidController> Controllers()
        {
            lock (Lock) return _Plugged.ToList();
        }

        private static void WriteAscii(byte[] Memory, int Address, string Text)
        {
            for (int i = 0; i < 12; i++) Memory[Address + i] = i < Text.Length ? (byte)Text[i] : (byte)0;
        }

        /// <summary>
        /// A device node as the setup API lists it.
        /// </summary>
        internal class Node
        {
            public Guid SetupClass;
            public string InstanceId;
            public string Manufacturer;
            public string Description;
            public string Location;
            public Guid? Interface;
            public string Path;
        }

        /// <summary>
        /// The nodes present now: for a controller in its application the USB device and its HID
        /// child, in DFU the bootloader's USB device; for each GSC400 its FTDI USB device.
        /// </summary>
        internal static List<Node> Nodes()
        {
            var nodes = new List<Node>();
            int port = 1;
            lock (Lock)
            {
                foreach (var c in _Plugged)
                {
                    string location = "Port_#" + (port++).ToString("0000") + ".Hub_#0001";
                    if (c.AppPresent)
                    {
                        nodes.Add(new Node { SetupClass = DeviceSetupGuids.Usb, InstanceId = string.Format("USB\\VID_{0:X4}&PID_{1:X4}\\{2}", Vid, c.Pid, c.Serial),
                            Manufacturer = "(Standard USB Host Controller)", Description = "USB Input Device", Location = location });
                        nodes.Add(new Node { SetupClass = DeviceSetupGuids.Hid, InstanceId = c.HidInstanceId, Manufacturer = "(Standard system devices)",
                            Description = "HID-compliant device", Location = location, Interface = Hid.InterfaceGuid, Path = c.HidPath });
                    }
                    if (c.DfuPresent)
                    {
                        nodes.Add(new Node { SetupClass = DeviceSetupGuids.Usb, InstanceId = string.Format("USB\\VID_{0:X4}&PID_{1:X4}\\{2:X12}", Vid, DfuPid, c.Serial),
                            Manufacturer = "STMicroelectronics", Description = "STM Device in DFU Mode", Location = location, Interface = DeviceInterfaceGuids.DFU, Path = c.DfuPath });
                    }
                }
            }
            foreach (var g in FTD2XX_NET.SimulatedGsc400.List())
            {
                nodes.Add(new Node { SetupClass = DeviceSetupGuids.Usb, InstanceId = string.Format("USB\\VID_{0:X4}&PID_{1:X4}\\{2}", FTD2XX_NET.SimulatedGsc400.Vid, FTD2XX_NET.SimulatedGsc400.Pid, g.SerialNumber),
                    Manufacturer = "FTDI", Description = "USB Serial Converter", Location = "Port_#" + (port++).ToString("0000") + ".Hub_#0001", Interface = DeviceInterfaceGuids.FtdiD2xx,
                    Path = string.Format("\\\\?\\usb#vid_{0:x4}&pid_{1:x4}#{2}#{{{3}}}", FTD2XX_NET.SimulatedGsc400.Vid, FTD2XX_NET.SimulatedGsc400.Pid, g.SerialNumber, DeviceInterfaceGuids.FtdiD2xx).ToLowerInvariant() });
            }
            return nodes;
        }

        /// <summary>
        /// A handle opened with CreateFile on a controller's HID path.
        /// </summary>
        internal class Session
        {
            public SafeFileHandle Handle;
            public HidController Controller;
            public bool Read;
            public bool Write;
            public bool Lost;
            public bool Reading;
            public bool Cancelled;
            /// <summary>
            /// The input reports not yet read; like the HID driver, it keeps the newest 32.
            /// </summary>
            public readonly Queue<byte[]> Reports = new Queue<byte[]>();
        }

        internal static SafeFileHandle Open(string Path, UInt32 Access)
        {
            lock (Lock)
            {
                foreach (var closed in _Sessions.Where(s => s.Value.Handle.IsClosed).Select(s => s.Key).ToList()) _Sessions.Remove(closed);
                var c = _Plugged.FirstOrDefault(p => p.AppPresent && string.Equals(p.HidPath, Path, StringComparison.OrdinalIgnoreCase));
                if (c == null) return new SafeFileHandle(new IntPtr(-1), false);
                var session = new Session { Controller = c, Read = (Access & Kernal32.GENERIC_READ) != 0, Write = (Access & Kernal32.GENERIC_WRITE) != 0 };
                session.Handle = new SafeFileHandle(new IntPtr(_NextHandle++), false);
                _Sessions.Add(session.Handle.DangerousGetHandle().ToInt64(), session);
                return session.Handle;
            }
        }

        /// <summary>
        /// The live session of an open handle, or null once it is closed or its device gone.
        /// </summary>
        internal static Session Find(SafeFileHandle Handle)
        {
            Session session;
            if (Handle == null || Handle.IsClosed || Handle.IsInvalid) return null;
            lock (Lock)
            {
                if (!_Sessions.TryGetValue(Handle.DangerousGetHandle().ToInt64(), out session) || session.Lost) return null;
            }
            return session;
        }

        private static void Deliver(HidController Controller, byte[] Report)
        {
            lock (Lock)
            {
                foreach (var s in _Sessions.Values.Where(s => s.Controller == Controller && s.Read && !s.Lost))
                {
                    if (s.Reports.Count == 32) s.Reports.Dequeue();
                    s.Reports.Enqueue(Report);
                }
                Monitor.PulseAll(Lock);
            }
        }

        /// <summary>
        /// One EvlaLin controller: 8 KiB EEPROM, 4 KiB backup domain, key-values, a clock, 1 MiB
        /// of flash (STM32F4 sectors: 4 x 16 KiB, 64 KiB, 7 x 128 KiB from 0x08000000) and the
        /// live-data reports it sends every second.
        /// </summary>
        public class HidController
        {
            public const uint FlashStart = 0x08000000;
            public readonly int Pid;
            public readonly int Serial;
            public readonly byte[] Eeprom = Enumerable.Repeat((byte)0xFF, 0x2000).ToArray();
            public readonly byte[] BackupDomain = new byte[0x1000];
            public readonly byte[] Flash = Enumerable.Repeat((byte)0xFF, 0x100000).ToArray();
            public readonly Dictionary<int, byte[]> KeyValues = new Dictionary<int, byte[]>();
            /// <summary>
            /// Live-data reports by group (0xC0, 0xC1, 0xC3): 63 bytes each, sent every second
            /// while the application runs, with byte 5 set to the group.
            /// </summary>
            public readonly Dictionary<byte, byte[]> LiveData = new Dictionary<byte, byte[]>();
            public int Resets;

            internal readonly ushort VersionBcd;
            internal readonly DfuBootloader Bootloader;
            private DateTime _ClockSet = new DateTime(2000, 1, 1);
            private DateTime _ClockSetAt = DateTime.UtcNow;
            internal bool Plugged = true;
            private bool _InDfu;
            private bool _Attached = true;
            private Timer _LiveTimer;

            internal HidController(int pid, int serial, byte FwMajor, byte FwMinor)
            {
                Pid = pid;
                Serial = serial;
                VersionBcd = (ushort)(Bcd(FwMajor) << 8 | Bcd(FwMinor));
                Bootloader = new DfuBootloader(this);
            }

            private static int Bcd(byte Value)
            {
                return Value / 10 % 10 << 4 | Value % 10;
            }

            /// <summary>
            /// The real-time clock, as last set by the time and date test commands.
            /// </summary>
            public DateTime Clock
            {
                get { lock (Lock) return _ClockSet + (DateTime.UtcNow - _ClockSetAt); }
            }

            public bool InDfu
            {
                get { lock (Lock) return _InDfu; }
            }

            internal bool AppPresent { get { return Plugged && _Attached && !_InDfu; } }
            internal bool DfuPresent { get { return Plugged && _Attached && _InDfu; } }
            internal string HidInstanceId { get { return string.Format("HID\\VID_{0:X4}&PID_{1:X4}\\7&{2:X8}&0&0000", Vid, Pid, Serial); } }
            internal string HidPath { get { return string.Format("\\\\?\\hid#vid_{0:x4}&pid_{1:x4}#7&{2:x8}&0&0000#{{{3}}}", Vid, Pid, Serial, Hid.InterfaceGuid); } }
            internal string DfuPath { get { return string.Format("\\\\?\\usb#vid_{0:x4}&pid_{1:x4}#{2:x12}#{{{3}}}", Vid, DfuPid, Serial, DeviceInterfaceGuids.DFU); } }

            /// <summary>
            /// Leaves the bus: open handles and DFU sessions are lost.
            /// </summary>
            internal void Detach()
            {
                lock (Lock)
                {
                    _Attached = false;
                    foreach (var s in _Sessions.Values.Where(s => s.Controller == this)) s.Lost = true;
                    Bootloader.Lose();
                    Monitor.PulseAll(Lock);
                }
            }

            /// <summary>
            /// Restarts after the reply has gone out: detaches, then enumerates again in the
            /// application or in the bootloader.
            /// </summary>
            internal void Restart(bool IntoDfu)
            {
                Task.Delay(DETACH_DELAY_MS).ContinueWith(t =>
                {
                    Detach();
                    Task.Delay(ENUMERATE_DELAY_MS).ContinueWith(t2 =>
                    {
                        lock (Lock)
                        {
                            if (!Plugged) return;
                            _InDfu = IntoDfu;
                            _Attached = true;
                        }
                    });
                });
            }

            internal void StartLiveData()
            {
                _LiveTimer = new Timer(o =>
                {
                    List<byte[]> reports;
                    lock (Lock)
                    {
                        if (!AppPresent) return;
                        reports = LiveData.Select(g => { var r = (byte[])g.Value.Clone(); r[5] = g.Key; return Report(r); }).ToList();
                    }
                    foreach (var r in reports) Deliver(this, r);
                }, null, 1000, 1000);
            }

            internal void StopLiveData()
            {
                _LiveTimer.Dispose();
            }

            private static byte[] Report(byte[] Payload)
            {
                var report = new byte[64];
                Array.Copy(Payload, 0, report, 1, 63);
                return report;
            }

            /// <summary>
            /// Takes one output report (report id, then the 31-byte request) and answers it
            /// REPLY_DELAY_MS later.
            /// </summary>
            internal void Receive(byte[] OutputReport)
            {
                byte[] request = OutputReport.Skip(1).Take(31).ToArray();
                Task.Delay(REPLY_DELAY_MS).ContinueWith(t =>
                {
                    byte[] reply = Answer(request);
                    if (reply != null) Deliver(this, Report(reply));
                });
            }

            /// <summary>
            /// Request: address high/low at 3-4, command at 5, length at 6, data from 7. The reply
            /// echoes bytes 3-6 and carries the data from 7. Requests out of range or unknown get
            /// no reply.
            /// </summary>
            private byte[] Answer(byte[] Request)
            {
                var reply = new byte[63];
                Array.Copy(Request, 3, reply, 3, 4);
                int address = Request[3] * 256 + Request[4];
                int length = Request[6];
                lock (Lock)
                {
                    switch (Request[5])
                    {
                        case 0xA0:
                        case 0xA1:
                            byte[] memory = Request[5] == 0xA0 ? Eeprom : BackupDomain;
                            if (length > 56 || address + length > memory.Length) return null;
                            Array.Copy(memory, address, reply, 7, length);
                            break;
                        case 0xA2:
                            if (length > 56) return null;
                            byte[] value;
                            if (!KeyValues.TryGetValue(address, out value)) value = new byte[0];
                            for (int i = 0; i < length; i++) reply[7 + i] = i < value.Length ? value[i] : (byte)0xFF;
                            break;
                        case 0xA3:
                        case 0xA4:
                            memory = Request[5] == 0xA3 ? Eeprom : BackupDomain;
                            if (length > 24 || address + length > memory.Length) return null;
                            Array.Copy(Request, 7, memory, address, length);
                            Array.Copy(Request, 7, reply, 7, length);
                            break;
                        case 0xA5:
                            if (length > 24) return null;
                            KeyValues[address] = Request.Skip(7).Take(length).ToArray();
                            Array.Copy(Request, 7, reply, 7, length);
                            break;
                        case 0xE1:
                            if (!TestCommand(Request)) return null;
                            Array.Copy(Request, reply, 31);
                            break;
                        default:
                            return null;
                    }
                }
                return reply;
            }

            /// <summary>
            /// The sub-command is in byte 30: 0x88 reset, 0x99 enter DFU, 0x72 time (29 hour, 28
            /// minute, 27 second), 0x75 date (29 day, 28 month, 27 year - 2000).
            /// </summary>
            private bool TestCommand(byte[] Request)
            {
                DateTime now = _ClockSet + (DateTime.UtcNow - _ClockSetAt);
                switch (Request[30])
                {
                    case 0x88:
                        Resets++;
                        Restart(false);
                        return true;
                    case 0x99:
                        Restart(true);
                        return true;
                    case 0x72:
                        if (Request[29] > 23 || Request[28] > 59 || Request[27] > 59) return false;
                        SetClock(now.Date + new TimeSpan(Request[29], Request[28], Request[27]));
                        return true;
                    case 0x75:
                        if (Request[28] < 1 || Request[28] > 12 || Request[29] < 1 || Request[29] > DateTime.DaysInMonth(2000 + Request[27], Request[28])) return false;
                        SetClock(new DateTime(2000 + Request[27], Request[28], Request[29]) + now.TimeOfDay);
                        return true;
                    default:
                        return false;
                }
            }

            private void SetClock(DateTime Value)
            {
                _ClockSet = Value;
                _ClockSetAt = DateTime.UtcNow;
            }
        }
    }
}
