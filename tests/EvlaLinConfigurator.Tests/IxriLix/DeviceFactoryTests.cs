/*
 * Runs the USB device factory against simulated controllers the way a caller would. Start builds a
 * factory for one vendor and product id, feeds its two events into blocking queues and starts it.
 * Next pulls events from a queue until one matches, and Send issues a data request and waits for
 * its Ok update. Each test plugs a device and follows its events by device id. In finally it
 * terminates the factory before unplugging the device, so no plugged controller is left for the
 * next test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using IxriLix.Device;
using IxriLix.Device_Factory;
using IxriLix.Main.Entry_Point;
using IxriLix.Support;
using Xunit;
using ZalnoRix.Main;
using ZenteVel.Memory;
using Factory = IxriLix.Device_Factory.EvlaLinUsbDeviceFactory;

// The simulated cable is one stack for the whole process: a controller in DFU mode plugged by one
// test would be counted by another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvlaLinConfigurator.Tests.IxriLix
{
    /// <summary>
    /// Drives the factory as DeviceEntity does (search ids, events, SendMessage, GetDeviceId) over
    /// the device-stack stand-in.
    /// </summary>
    public class DeviceFactoryTests
    {
        /// <summary>
        /// Bounds each single wait for an event; Next may wait longer in total if unmatched events
        /// keep arriving.
        /// </summary>
        private const int TIMEOUT_MS = 20000;

        /// <summary>
        /// The handlers run on the factory's threads and add here; the test thread takes the events
        /// out in order.
        /// </summary>
        private readonly BlockingCollection<Factory.DeviceInfoEventArgs> _Info = new BlockingCollection<Factory.DeviceInfoEventArgs>();
        private readonly BlockingCollection<Factory.MessageUpdateEventArgs> _Msg = new BlockingCollection<Factory.MessageUpdateEventArgs>();

        private Factory Start(string Pid, string Vid = "0483")
        {
            var f = new Factory(new List<DeviceSearchId> { DeviceSearchId.Create(Vid, null, Pid, null) });
            f.DeviceInfoUpdateEvent += (s, e) => _Info.Add(e);
            f.MessageUpdateEvent += (s, e) => _Msg.Add(e);
            f.Start();
            return f;
        }

        private static T Next<T>(BlockingCollection<T> Events, Func<T, bool> Match)
        {
            T e;
            // Events that don't match are taken and dropped, so a later Next cannot see them.
            do Assert.True(Events.TryTake(out e, TIMEOUT_MS), "no event"); while (!Match(e));
            return e;
        }

        private DataRequest Send(Factory F, int DeviceId, RequestTypeEnum Type, Mem Data)
        {
            var dr = new DataRequest { Type = Type, Priority = PriorityEnum.Low, Device = DeviceId, Data = Data };
            // False means the request was accepted; the call returns true for a device id the
            // factory doesn't know, as the first test checks.
            Assert.False(F.SendMessage(dr, CancellationToken.None));
            // The update is matched to this very request object and device, since other updates
            // may be queued.
            Assert.Equal(MessageUpdateType.Ok, Next(_Msg, e => e.Dr == dr && e.DeviceId == DeviceId).UpdateType);
            return dr;
        }

        [Fact]
        public void ReportsPluggedControllerReadsItAndReportsItsRemovalAndReturn()
        {
            var f = Start("5761");
            SimulatedDevices.HidController c = null;
            try
            {
                c = SimulatedDevices.PlugHid(0x5761, 4721, 2, 5, 3, 1, 7);
                // Three known bytes in the simulated EEPROM at 0x40, read back below.
                new byte[] { 9, 8, 7 }.CopyTo(c.Eeprom, 0x40);
                var added = Next(_Info, e => true);
                Assert.Equal(DevEvtStatus.Inserted, added.Status);
                Assert.True(added.DeviceId >= 1);
                Assert.Equal(4721, f.GetDeviceId(added.DeviceId).HidSerialNumber);
                // The device serial number string is filled in after the insertion, so the test
                // waits for a Changed event that carries "4721".
                Next(_Info, e => e.DeviceId == added.DeviceId && e.Status == DevEvtStatus.Changed && f.GetDeviceId(e.DeviceId).DeviceSerialNumber == "4721");

                var read = Send(f, added.DeviceId, RequestTypeEnum.Read, new Mem(new DataSegment(0x40, 3)));
                Assert.Equal(new byte[] { 9, 8, 7 }, read.Data[0].Data.Bytes);
                // An id 100 past the real one belongs to no device.
                Assert.True(f.SendMessage(new DataRequest { Device = added.DeviceId + 100 }, CancellationToken.None));

                SimulatedDevices.Unplug(c);
                Next(_Info, e => e.DeviceId == added.DeviceId && e.Status == DevEvtStatus.Removed);

                // Plugged back, it is the same device; closed with RemoveDevice, it stays away
                // while it stays plugged.
                c = SimulatedDevices.PlugHid(0x5761, 4721, 2, 5, 3, 1, 7);
                Next(_Info, e => e.DeviceId == added.DeviceId && e.Status == DevEvtStatus.Changed);
                f.RemoveDevice(added.DeviceId);
                Assert.Null(f.GetDeviceId(added.DeviceId));
                Thread.Sleep(1000);
                // After a second, no Inserted event is waiting in the queue, so the removed device
                // has not been added again.
                Assert.DoesNotContain(_Info, e => e.Status == DevEvtStatus.Inserted);
            }
            finally
            {
                f.Terminate();
                // c is null only if the first PlugHid threw; otherwise the device is unplugged
                // after the factory stops.
                if (c != null) SimulatedDevices.Unplug(c);
            }
        }

        [Fact]
        public void ReportsGsc400BehindTheFtdiDriver()
        {
            var f = Start("6001", "0403");
            try
            {
                FTD2XX_NET.SimulatedGsc400.Plug("GSCF0001", 1, 2, 4, 3, 9, "7654322");
                int id = Next(_Info, e => e.Status == DevEvtStatus.Inserted).DeviceId;
                Next(_Info, e => e.DeviceId == id && e.Status == DevEvtStatus.Changed && f.GetDeviceId(id).DeviceSerialNumber == "7654322");
                // The id reports the device type found behind the FTDI driver.
                Assert.Equal(sDeviceInfo.DeviceTypeEnum.FTDI_GSC400, f.GetDeviceId(id).DeviceType);
            }
            finally
            {
                f.Terminate();
                FTD2XX_NET.SimulatedGsc400.Unplug("GSCF0001");
            }
        }
    }
}
