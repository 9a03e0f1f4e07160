/*
 * Drives the device classes the way the program wires them, from a request down to simulated
 * controllers. The device tests plug a controller and find it with Discover. They build the device
 * with a Factory that collects finished requests, call UsbAdded and wait for Ready. Send then
 * pushes requests through SendMsg and checks how each ended, and the test compares the
 * controller's memory. Other tests isolate one layer: the GSC400 protocol over a buffer that never
 * answers, the Scheduler over a protocol the test holds, the Tracker's verify retries, and DFU
 * erase and download after switching a controller into DFU mode. The tests plug different product
 * ids, because Discover uses Single and would fail on two matches.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FTD2XX_NET;
using IxriLix.Device;
using IxriLix.Device.Dfu;
using IxriLix.Device.FtdiUsb;
using IxriLix.Device_Factory;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Sch;
using IxriLix.Protocols;
using IxriLix.Support;
using Xunit;
using ZalnoRix.Buffers;
using ZalnoRix.Device.Dfu;
using ZalnoRix.Main;
using ZenteVel.DFU;
using ZenteVel.Memory;

namespace EvlaLinConfigurator.Tests.IxriLix
{
    /// <summary>
    /// Drives IxriLix's devices as the program joins them (device, Scheduler, protocol, buffer) down
    /// to the device-stack stand-in's simulated controllers.
    /// </summary>
    public class DeviceLayerTests
    {
        /// <summary>
        /// One limit, 20 s, shared by every poll, every reply take and every task wait in this
        /// class.
        /// </summary>
        private const int TIMEOUT_MS = 20000;

        /// <summary>
        /// Collects the finished requests a device reports, as the factory would.
        /// </summary>
        private class Factory : IDeviceHasUpdate
        {
            /// <summary>
            /// A blocking collection, so device threads can add finished requests while the test
            /// thread blocks in TryTake with a timeout.
            /// </summary>
            public readonly BlockingCollection<Tuple<DataRequest, MessageUpdateType>> Done = new BlockingCollection<Tuple<DataRequest, MessageUpdateType>>();

            public void MessageUpdate(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
            {
                // Only Ok and Fail are queued; other update kinds are dropped, so each finished
                // request yields at most one item for Send to take.
                if (UpdateType == MessageUpdateType.Ok || UpdateType == MessageUpdateType.Fail) Done.Add(Tuple.Create(Dr, UpdateType));
            }

            public void ProgressUpdate(int DeviceId, DataRequest Dr, int Progress) { }

            public void DeviceInfoUpdate(int DeviceId, DevEvtStatus Status) { }
        }

        /// <summary>
        /// Finds one device through IxriLix's discovery: setup class, install state, interface path.
        /// </summary>
        private static sDeviceInfo Discover(string Vid, string Pid, Guid SetupClass, Guid Interface)
        {
            var list = new List<sDeviceInfo>();
            var ids = new List<DeviceSearchId> { new DeviceSearchId(Vid, Pid) };
            // The three discovery steps run in this order: the device is found by VID/PID under
            // the setup class, its install state is set, and then the interface path is attached.
            DeviceInfo.GetUsbDeviceInfo(list, ids, SetupClass);
            sDeviceInfo.SetInstallState(list);
            DeviceInfo.AddDevicePath(list, ids, Interface);
            // Single throws InvalidOperationException when no entry, or more than one, has a path;
            // EnterDfuAndOpen catches exactly that to keep polling.
            sDeviceInfo info = list.Single(i => i.DevicePath != null);
            // Id 1 matches the Device = 1 that every request in this class carries.
            info.DeviceId = 1;
            return info;
        }

        private static void WaitFor(Func<bool> Condition)
        {
            TestWait.WaitFor(Condition, TIMEOUT_MS);
        }

        /// <summary>
        /// Sends a request, checks how it ended and returns it with the data the device gave.
        /// </summary>
        private static DataRequest Send(Action<DataRequest, CancellationToken> SendMsg, Factory F, MessageUpdateType Expected, RequestTypeEnum Type,
            DataSegment Ds, CancellationToken Token = default(CancellationToken))
        {
            // A null Ds leaves Data unset, for commands that carry no data such as ResetDevice and
            // Dfu.
            var dr = new DataRequest { Type = Type, Priority = PriorityEnum.Low, Device = 1 };
            if (Ds != null)
            {
                dr.Data = new Mem();
                dr.Data.Add(Ds, EMemType.Mem, 0);
            }
            SendMsg(dr, Token);
            Tuple<DataRequest, MessageUpdateType> done;
            // TryTake gives up after TIMEOUT_MS, so a request that never ends fails the test
            // instead of hanging it.
            Assert.True(F.Done.TryTake(out done, TIMEOUT_MS), "no reply");
            // Checks that the reply is for this very request object; the returned dr holds
            // whatever data the device filled in on a read.
            Assert.Same(dr, done.Item1);
            Assert.Equal(Expected, done.Item2);
            return dr;
        }

        private static byte[] Bytes(int Count, int Seed)
        {
            // Byte i is (i * 7 + Seed) truncated to 8 bits, so Bytes(4, 9) is 9, 16, 23, 30;
            // different seeds keep one test's patterns from matching another's.
            return Enumerable.Range(0, Count).Select(i => (byte)(i * 7 + Seed)).ToArray();
        }

        [Fact]
        public void HidControllerReadsWritesTakesTestCommandsAndLiveData()
        {
            // The versions and serial asserted below come back from these arguments: 2, 5 as
            // "2.05", 3, 1, 7 as "3.01.07", and 4711 as the serial.
            var c = SimulatedDevices.PlugHid(0x5751, 4711, 2, 5, 3, 1, 7);
            var live = new byte[63];
            live[27] = 0x98; live[28] = 0x3A;    // engine speed 1500.0 RPM
            c.LiveData[0xC0] = live;
            // Seeds the EEPROM so the read at 0x100 has known content.
            Bytes(8, 1).CopyTo(c.Eeprom, 0x100);
            var f = new Factory();
            var info = Discover("0483", "5751", DeviceSetupGuids.Hid, DeviceInterfaceGuids.Hid);
            var dev = new EvlaLinHidDevice(info, f);
            try
            {
                dev.UsbAdded();
                // UsbAdded connects in the background, so the version and serial fields are only
                // checked once Ready is reached.
                WaitFor(() => info.DeviceState == sDeviceInfo.DeviceStateEnum.Ready);
                Assert.Equal("2.05", info.DeviceHardwareVersion);
                Assert.Equal("3.01.07", info.DeviceFirmwareVersion.ToString());
                Assert.Equal("4711", info.DeviceSerialNumber);
                Assert.Equal(4711, info.HidSerialNumber);

                var read = Send(dev.SendMsg, f, MessageUpdateType.Ok, RequestTypeEnum.Read, new DataSegment(0x100, 8));
                // Read data comes back in the request's first memory segment.
                Assert.Equal(Bytes(8, 1), read.Data[0].Data.Bytes);

                Send(dev.SendMsg, f, MessageUpdateType.Ok, RequestTypeEnum.Write, new DataSegment(0x120, 4, Bytes(4, 9)));
                // The write must have landed in the controller's EEPROM at 0x120.
                Assert.Equal(Bytes(4, 9), c.Eeprom.Skip(0x120).Take(4));

                // Date bytes: year - 2000, month, day.
                Send(dev.SendMsg, f, MessageUpdateType.Ok, RequestTypeEnum.ChangeDate, new DataSegment(0, 3, new byte[] { 30, 6, 24 }));
                Assert.Equal(new DateTime(2030, 6, 24), c.Clock.Date);

                // The view can be null before the first live frame is shown, hence the fallback to
                // an empty string.
                WaitFor(() => (dev.GetViewAsString() ?? "").Contains("Engine Speed:          1500 RPM"));

                // A key-value longer than the 24 data bytes of a write packet is refused, not sent.
                var kv = new DataRequest { Type = RequestTypeEnum.Write, Priority = PriorityEnum.Low, Device = 1, Data = new Mem() };
                kv.Data.Add(new DataSegment(7, 30, Bytes(30, 1)), EMemType.Keyval, 0);
                dev.SendMsg(kv, CancellationToken.None);
                Tuple<DataRequest, MessageUpdateType> done;
                Assert.True(f.Done.TryTake(out done, TIMEOUT_MS), "no reply");
                Assert.Equal(MessageUpdateType.Fail, done.Item2);
                // The 30-byte value ends in Fail and key 7 never reaches the controller.
                Assert.False(c.KeyValues.ContainsKey(7));

                Send(dev.SendMsg, f, MessageUpdateType.Ok, RequestTypeEnum.ResetDevice, null);
                // The controller counts the reset in its own time, so the count is polled.
                WaitFor(() => c.Resets == 1);
            }
            finally
            {
                // Terminate comes before Unplug so the device stops using the controller before it
                // disappears.
                dev.Terminate();
                SimulatedDevices.Unplug(c);
            }
        }

        [Fact]
        public void UnpluggedHidControllerEndsReadInError()
        {
            // A product id of its own, so discovery cannot pick up another test's controller.
            var c = SimulatedDevices.PlugHid(0x5752, 4712, 2, 5, 3, 1, 7);
            var f = new Factory();
            var info = Discover("0483", "5752", DeviceSetupGuids.Hid, DeviceInterfaceGuids.Hid);
            var dev = new EvlaLinHidDevice(info, f);
            try
            {
                dev.UsbAdded();
                WaitFor(() => info.DeviceState == sDeviceInfo.DeviceStateEnum.Ready);
                // Pulled only after Ready, so the device is open when the controller disappears.
                SimulatedDevices.Unplug(c);
                // The token cancels after 5 s, well inside TIMEOUT_MS, so the request has a bound
                // even if the removal goes unnoticed; either way it must end in Fail.
                using (var cancel = new CancellationTokenSource(5000))
                {
                    Send(dev.SendMsg, f, MessageUpdateType.Fail, RequestTypeEnum.Read, new DataSegment(0, 8), cancel.Token);
                }
            }
            finally
            {
                dev.Terminate();
            }
        }

        [Fact]
        public void Gsc400ReachesReadyReadsAFullSegmentAndWritesWithVerify()
        {
            // As the asserts show, the arguments come back as hardware "1.02", firmware "4.03.09"
            // and serial "7654321"; the first string is the key that Unplug uses.
            var g = SimulatedGsc400.Plug("GSCT0001", 1, 2, 4, 3, 9, "7654321");
            Bytes(56, 3).CopyTo(g.Memory, 0x200);
            var f = new Factory();
            var info = Discover("0403", "6001", DeviceSetupGuids.Usb, DeviceInterfaceGuids.FtdiD2xx);
            var dev = new GSC400FtdiUsbDevice(info, f);
            try
            {
                dev.UsbAdded();
                WaitFor(() => info.DeviceState == sDeviceInfo.DeviceStateEnum.Ready);
                Assert.Equal("1.02", info.DeviceHardwareVersion);
                Assert.Equal("4.03.09", info.DeviceFirmwareVersion.ToString());
                Assert.Equal("7654321", info.DeviceSerialNumber);

                // 56 bytes is the longest read segment, answered in the longest frame.
                var read = Send(dev.SendMsg, f, MessageUpdateType.Ok, RequestTypeEnum.Read, new DataSegment(0x200, 56));
                Assert.Equal(Bytes(56, 3), read.Data[0].Data.Bytes);

                // 0xC0 and 0xDB in the data travel escaped.
                var data = new byte[] { 0xC0, 0xDB, 5, 6 };
                Send(dev.SendMsg, f, MessageUpdateType.Ok, RequestTypeEnum.Write, new DataSegment(0x300, 4, data));
                // The unescaped bytes must be in memory, and the write must have passed its verify
                // to end in Ok.
                Assert.Equal(data, g.Memory.Skip(0x300).Take(4));
            }
            finally
            {
                dev.Terminate();
                SimulatedGsc400.Unplug("GSCT0001");
            }
        }


        /// <summary>
        /// A cable that takes every packet and never brings a reply.
        /// </summary>
        private class SilentBuffer : IBuffer
        {
            /// <summary>
            /// Accepts every packet as sent, yet GetByte and the byte count always report nothing
            /// received, so a protocol over it waits for a reply that never comes.
            /// </summary>
            public bool Init(string InitString) => true;
            public void Terminate() { }
            public void SetNotifyAction(Action Notifier) { }
            public bool GetByte(out byte oneByte) { oneByte = 0; return false; }
            public int GetNumOfBytesInRxBuffer() => 0;
            public BufPacketSendErr SendPacket(byte[] packet) => BufPacketSendErr.NoError;
            public void ClearBuffer() { }
            public event EventHandler<IBufferErrorEventArgs> SendError { add { } remove { } }
        }

        [Fact]
        public void Gsc400CommandWithoutReplyEndsInTimeOut()
        {
            // GSC400Com over the silent buffer returns a task that must complete by itself.
            var Read = GSC400Com.Create(new SilentBuffer()).SendPacket(RequestTypeEnum.ReadMem, new MemSegment(EMemType.Mem, 0, new DataSegment(0x200, 8)));
            Assert.True(Read.Wait(TIMEOUT_MS));
            // Wait returning true shows the protocol ended the packet on its own timer, with
            // TimeOut as the result.
            Assert.Equal(PacketError.TimeOut, Read.Result);
        }

        /// <summary>
        /// A protocol whose packet stays on the wire until the test answers it.
        /// </summary>
        private class HeldProtocol : IProtocol
        {
            /// <summary>
            /// SendPacket hands out this task, so the packet stays in flight until the test sets
            /// its result; Sent tells the test the Scheduler has reached the protocol.
            /// </summary>
            public readonly TaskCompletionSource<PacketError> Reply = new TaskCompletionSource<PacketError>();
            public readonly ManualResetEventSlim Sent = new ManualResetEventSlim();
            public void Init(IBuffer Buffer) { }
            public void Terminate() { }
            public void CancelPacket() { }
            public Task<PacketError> SendPacket(RequestTypeEnum Command, MemSegment MsToSend) { Sent.Set(); return Reply.Task; }
            public DataSegment GetData() => null;
        }

        [Fact]
        public void ResetAnsweredAfterItsSchedulerIsTerminatedStillEnds()
        {
            var Ended = new BlockingCollection<MessageUpdateType>();
            // The callback records only the update kind the Scheduler reports for each request.
            var Sch = Scheduler.Create(1, (Id, Dr, Kind, Priority) => Ended.Add(Kind), null);
            var Protocol = new HeldProtocol();
            Sch.Init(Protocol);
            // DeviceAvailable is needed before the Scheduler passes the queued reset to the
            // protocol.
            Sch.DeviceAvailable();
            Sch.AddNewMessage(new Tracker(new DataRequest { Type = RequestTypeEnum.ResetDevice, Priority = PriorityEnum.Low, Device = 1 }, 3, 3, CancellationToken.None));
            // Waits until the reset is on the wire, so Terminate below hits an in-flight packet.
            Assert.True(Protocol.Sent.Wait(TIMEOUT_MS));
            // The device is closed while its reset is on the wire; the answer comes after.
            Sch.Terminate();
            Protocol.Reply.SetResult(PacketError.Terminated);
            MessageUpdateType Update;
            Assert.True(Ended.TryTake(out Update, TIMEOUT_MS));
            // Even after Terminate, the late answer must still produce an update for the reset,
            // and it must be Success.
            Assert.Equal(MessageUpdateType.Success, Update);
        }

        /// <summary>
        /// Sends the controller into DFU mode through its own device, then opens the DFU device
        /// that comes up in its place.
        /// </summary>
        private static SafeDfuHandle EnterDfuAndOpen(SimulatedDevices.HidController c, string Pid)
        {
            var f = new Factory();
            var info = Discover("0483", Pid, DeviceSetupGuids.Hid, DeviceInterfaceGuids.Hid);
            var dev = new EvlaLinHidDevice(info, f);
            try
            {
                dev.UsbAdded();
                WaitFor(() => info.DeviceState == sDeviceInfo.DeviceStateEnum.Ready);
                // The Dfu request needs no data; the controller switches mode afterwards, so its
                // state is polled.
                Send(dev.SendMsg, f, MessageUpdateType.Ok, RequestTypeEnum.Dfu, null);
                WaitFor(() => c.InDfu);
            }
            finally
            {
                // The HID device is terminated before the DFU device is searched for, since the
                // HID device is gone by then.
                dev.Terminate();
            }

            sDeviceInfo dfu = null;
            // Discover throws InvalidOperationException until the DFU device with product id DF11
            // shows up, so each throw counts as not yet and the poll retries.
            WaitFor(() => { try { dfu = Discover("0483", "DF11", DeviceSetupGuids.Usb, DeviceInterfaceGuids.DFU); return true; } catch (InvalidOperationException) { return false; } });
            SafeDfuHandle handle;
            // STDFU_Open returns a uint error code; anything but no-error fails the test, and the
            // caller owns the open handle and must dispose it.
            Assert.Equal((uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError, DfuInterop.STDFU_Open(dfu.DevicePath, out handle));
            return handle;
        }

        [Fact]
        public void EnterDfuThenProgramAndVerifyImage()
        {
            var c = SimulatedDevices.PlugHid(0x5753, 4713, 2, 5, 3, 1, 7);
            SafeDfuHandle handle = EnterDfuAndOpen(c, "5753");

            const int start = 0x08000000;
            // Sector 11 starts 0xE0000 into flash and ends at start + 0x100000, the end of the
            // controller's flash, as the tail assert relies on.
            const int lastSector = start + 0xE0000;
            var sectors = new List<MappingSector>
            {
                new MappingSector { Name = "Sector 0", dwSectorIndex = 0, dwStartAddress = start, dwSectorSize = 0x4000 },
                new MappingSector { Name = "Sector 1", dwSectorIndex = 1, dwStartAddress = start + 0x4000, dwSectorSize = 0x4000 },
                new MappingSector { Name = "Sector 11", dwSectorIndex = 11, dwStartAddress = lastSector, dwSectorSize = 0x20000 },
            };
            // The first element straddles sectors 0 and 1, both holding old data, so it programs
            // only if both are erased; the second ends where the flash ends, on a whole block.
            for (int i = 0x3000; i < 0x5000; i++) c.Flash[i] = 0;
            // 0x800 + 1500 = 3548 bytes from 0x3800 end at 0x45DC, past the 0x4000 boundary into
            // sector 1.
            var head = new DfuImageElement(start + 0x3800, 0x800 + 1500, Bytes(0x800 + 1500, 5));
            // Ends at lastSector + 0x20000, the last flash address.
            var tail = new DfuImageElement(lastSector + 0x20000 - 2048, 2048, Bytes(2048, 11));
            var updater = new TaskStatusAndControl(() => { }, new SynchronizationContext());
            using (handle)
            {
                // Start returns a task; Result blocks until erase and download finish.
                var status = new DfuEraseDownloadUpload(handle, TestDfu.File(head, tail), sectors, 1024, updater).Start().Result;
                Assert.Equal(EFirmwareDownloadStatus.Success, status);
            }
            Assert.Equal(head.Data, c.Flash.Skip(0x3800).Take(head.Size));
            // 0x3000 was zeroed and lies outside head, so 0xFF there proves sector 0 was erased.
            Assert.Equal(0xFF, c.Flash[0x3000]);
            // 0x45DC, just past head, was zeroed too, so 0xFF there proves sector 1 was erased.
            Assert.Equal(0xFF, c.Flash[0x3800 + head.Size]);
            Assert.Equal(tail.Data, c.Flash.Skip(c.Flash.Length - 2048));
            // Not in a finally block, so a failed assert above leaves the controller plugged.
            SimulatedDevices.Unplug(c);
        }

        /// <summary>
        /// Runs posted callbacks at once, so the progress report after the erase runs inside the
        /// update.
        /// </summary>
        private class InlineContext : SynchronizationContext
        {
            /// <summary>
            /// Runs the callback at once on the posting thread; the base class would queue it to
            /// the thread pool.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) { d(state); }
        }

        [Fact]
        public void DfuControllerPulledAfterEraseEndsInDownloadFailure()
        {
            var c = SimulatedDevices.PlugHid(0x5754, 4714, 2, 5, 3, 1, 7);
            SafeDfuHandle handle = EnterDfuAndOpen(c, "5754");
            var sectors = new List<MappingSector> { new MappingSector { Name = "Sector 0", dwSectorIndex = 0, dwStartAddress = 0x08000000, dwSectorSize = 0x4000 } };
            bool pulled = false;
            // The first progress report comes after the erase: the cable is pulled there.
            var updater = new TaskStatusAndControl(() => { if (!pulled) { pulled = true; SimulatedDevices.Unplug(c); } }, new InlineContext());
            using (handle)
            {
                var run = new DfuEraseDownloadUpload(handle, TestDfu.File(new DfuImageElement(0x08000000, 1024, Bytes(1024, 3))), sectors, 1024, updater).Start();
                // A false Wait means the update never noticed the lost device.
                Assert.True(run.Wait(TIMEOUT_MS), "the update hangs");
                Assert.Equal(EFirmwareDownloadStatus.DownloadFailure, run.Result);
            }
        }

        [Fact]
        public void VerifyReadWithoutReplyEndsAfterTheAttemptLimit()
        {
            var dr = new DataRequest { Type = RequestTypeEnum.Write, Priority = PriorityEnum.Low, Device = 1, Data = new Mem() };
            dr.Data.Add(new DataSegment(0x120, 4, Bytes(4, 9)));
            var t = new global::IxriLix.Main.Sch.Tracker(dr, 3, 3, CancellationToken.None);
            RequestTypeEnum action;
            MemSegment ms;
            // The first call hands out the write itself.
            t.GetNextMemSegmentToSend(out action, out ms);
            // Feeding the written data back completes the write, so the following calls move to
            // verifying.
            t.ProcessRecievedDataSegment(new DataSegment(0x120, 4, Bytes(4, 9)));
            // Each verify read goes unanswered.
            for (int i = 0; i < 3; i++)
            {
                // Each unanswered verify is offered again as a ReadMem.
                Assert.Equal(global::IxriLix.Main.Sch.Tracker.DsToSendEnum.DsAvailable, t.GetNextMemSegmentToSend(out action, out ms));
                Assert.Equal(RequestTypeEnum.ReadMem, action);
            }
            // After three offers the fourth call reports the limit instead of a segment.
            Assert.Equal(global::IxriLix.Main.Sch.Tracker.DsToSendEnum.ExceededTries, t.GetNextMemSegmentToSend(out action, out ms));
        }
    }
}
