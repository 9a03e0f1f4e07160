using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.Main.EventLog;
using EvlaLinConfigurator.Main.Tasks;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using IxriLix.Support;
using Xunit;
using ZalnoRix.Main;
using ZenteVel;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Devices;
using ZenteVel.Memory;
using ZenteVel.Package.Manifest;
using ZenteVel.Setting;
using ZenteVel.Tasks;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    /// <summary>
    /// The device jobs run as the program runs them: started on one UI thread (the factory's
    /// events and the task groups come back to it) through ConfiguratorTasks, TaskGroup,
    /// DeviceEntity and the device factory, down to the simulated controllers of the
    /// device-stack stand-in. Where a job's view-model needs GuiMng (WPF, which Mono lacks), the
    /// test starts from the ConfiguratorTasks call that its command makes.
    /// </summary>
    public partial class DeviceJobsTests : IClassFixture<DeviceJobsTests.Fixture>
    {
        private const int TIMEOUT_MS = 30000;

        /// <summary>
        /// The UI thread: runs posted work in order and keeps what it throws for the test.
        /// </summary>
        private class UiThread : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _Work = new BlockingCollection<Action>();
            public readonly ConcurrentQueue<Exception> Errors = new ConcurrentQueue<Exception>();

            public UiThread()
            {
                new Thread(() =>
                {
                    SetSynchronizationContext(this);
                    foreach (Action Work in _Work.GetConsumingEnumerable())
                    {
                        try { Work(); }
                        catch (Exception e) { Errors.Enqueue(e); }
                    }
                }) { IsBackground = true }.Start();
            }

            public override void Post(SendOrPostCallback d, object state) { _Work.Add(() => d(state)); }

            public override void Send(SendOrPostCallback d, object state) { Run(() => d(state)); }

            public void Run(Action Work)
            {
                var Done = new ManualResetEventSlim();
                _Work.Add(() => { try { Work(); } finally { Done.Set(); } });
                Assert.True(Done.Wait(TIMEOUT_MS), "UI thread busy");
            }

            public T Get<T>(Func<T> Work)
            {
                T Result = default(T);
                Run(() => Result = Work());
                return Result;
            }
        }

        /// <summary>
        /// Starts the device side as App_Startup does, over the sample configurations without their
        /// list and sender settings (their code needs WPF types, which Mono lacks) and the
        /// checksum over the list: while this fixture holds them, every host of CFG_EVLALIN or
        /// CFG_GSC400 is built from them.
        /// </summary>
        public class Fixture : IDisposable
        {
            private readonly List<ConfigSource> _Configs = new List<ConfigSource>();

            public Fixture()
            {
                SamplePackage.Load();
                foreach (string Key in new[] { "CFG_EVLALIN", "CFG_GSC400" })
                {
                    XElement Xml = XElement.Load(ConfigManifestMng.Get().GetConfigIo(Key));
                    Xml.Element("Groups").Descendants().Where(e => new[] { "SettingList", "SettingSender", "ChecksumGenerator", "VerifyChecksum" }.Contains(e.Name.LocalName)).Remove();
                    _Configs.Add(new ConfigSource(Xml));
                }
                Ui.Run(() =>
                {
                    UiContext.Initialize();
                    DeviceBuffer.Init();
                    DeviceEntity.FindDevices();
                });
            }

            /// <summary>
            /// Stops the device side as GuiMng.Cleanup does and pulls the controllers, so that
            /// other tests' factories find none of them.
            /// </summary>
            public void Dispose()
            {
                Ui.Run(DeviceEntity.TerminateDevices);
                foreach (var Controller in _Plugged) SimulatedDevices.Unplug(Controller);
                _Configs.Clear();
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        private static readonly UiThread Ui = new UiThread();
        private static int _NextSerial = 80100;
        private static readonly ConcurrentBag<SimulatedDevices.HidController> _Plugged = new ConcurrentBag<SimulatedDevices.HidController>();

        public DeviceJobsTests(Fixture F)
        {
            Exception Left;
            while (Ui.Errors.TryDequeue(out Left)) { }
        }

        private static void WaitFor(Func<bool> Condition, bool UiMayFail = false)
        {
            TestWait.WaitFor(() => Ui.Get(Condition), TIMEOUT_MS, () => Assert.True(UiMayFail || Ui.Errors.IsEmpty, string.Join("\n", Ui.Errors)));
        }

        /// <summary>
        /// Plugs an EvlaLin controller (firmware 1.00, so the sample package's configuration) and
        /// waits until DeviceEntity lists it ready.
        /// </summary>
        private static SimulatedDevices.HidController Plug(out DeviceEntity Entity)
        {
            int Serial = Interlocked.Increment(ref _NextSerial);
            var Controller = SimulatedDevices.PlugHid(0x0001, Serial, 1, 0, 1, 0, 0);
            _Plugged.Add(Controller);
            DeviceEntity Found = null;
            WaitFor(() => (Found = DeviceEntity.DeviceList.FirstOrDefault(d => d.SerialNumber == Serial.ToString())) != null
                && Found.Status == DeviceStatus.Ready);
            Entity = Found;
            return Controller;
        }

        /// <summary>
        /// Runs Start on the UI thread and waits for every task group it starts (cancelled as it
        /// starts, as by the progress popup's Cancel, when Cancel is set); gives each group with
        /// the result it finished with.
        /// </summary>
        private static List<Tuple<TaskGroup, TaskResult>> RunGroups(Action Start, bool Cancel = false)
        {
            var Groups = new List<TaskGroup>();
            var Results = new ConcurrentDictionary<TaskGroup, TaskResult>();
            EventHandler Started = (Sender, e) =>
            {
                var Group = (TaskGroup)Sender;
                Groups.Add(Group);
                Group.Finished += (Result, a) => Results[Group] = (TaskResult)Result;
                if (Cancel) Group.Cancel();
            };
            Ui.Run(() =>
            {
                TaskGroup.Started += Started;
                try { Start(); }
                finally { TaskGroup.Started -= Started; }
            });
            WaitFor(() => Groups.All(g => Results.ContainsKey(g)));
            return Groups.Select(g => Tuple.Create(g, Results[g])).ToList();
        }

        [Fact]
        public void WatchControllersListsRemovesAndClosesThem()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            Assert.Equal("1.00.00", Entity.FirmwareVersion);
            Assert.Equal("EvlaLin controller", Entity.DisplayName);
            Assert.NotNull(Entity.ConfigSrc);

            DeviceView View = Ui.Get(() => new DeviceView(Entity));
            SimulatedDevices.Unplug(Controller);
            WaitFor(() => Entity.Status == DeviceStatus.Removed);

            Ui.Run(() => ((System.Windows.Input.ICommand)View.CmdRemoveController).Execute(null));
            Assert.DoesNotContain(Entity, Ui.Get(() => DeviceEntity.DeviceList.ToList()));
        }

        /// <summary>
        /// The values of the sample configuration that a set holds: NUM1 (EEPROM 32), BOOL1 (33).
        /// </summary>
        private static void AssertSet(Settings Set, decimal Num, bool Bool)
        {
            ConfigUiHost Host = SamplePackage.Host("CFG_EVLALIN");
            Host.Update(Set);
            Assert.Equal(Num, SamplePackage.Item<SettingNumber>(Host, "NUM1").Value);
            Assert.Equal(Bool, SamplePackage.Item<SettingBool>(Host, "BOOL1").Option2Checked);
        }

        [Fact]
        public void ReadSettingsFromReadMenusConfiguratorTasksCallIntoSet()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            Controller.Eeprom[32] = 42;
            Controller.Eeprom[33] = 1;
            var Devices = new List<DeviceIdent> { Entity.DeviceIdent };

            var Shown = RunGroups(() => ConfiguratorTasks.ReadSettingsAndView(null, Devices)).Single();
            AssertSet(((ITaskData)Shown.Item1.GetTask(1)).GetSettings(), 42, true);
            // Password and read passed; the tab (EntityView's display step) is WPF.
            Assert.Equal(2, Shown.Item1.CurrentTaskIndex);

            // A read started after its chain was cancelled ends as cancelled.
            ITask Read = null;
            Ui.Run(() =>
            {
                Read = DeviceEntity.CreateReadTask(Entity.DeviceIdent);
                Read.Start(null, new CancellationToken(true));
            });
            Assert.True(Ui.Errors.IsEmpty, string.Join("\n", Ui.Errors));
            Assert.Equal(TaskError.USER_CANCELED, Read.GetError);
        }

        /// <summary>
        /// A host of the sample configuration with NUM1 set, and the controller's memory holding
        /// that host's image with NUM1 at Stored, so that a store writes only what differs.
        /// </summary>
        private static ConfigUiHost Image(SimulatedDevices.HidController Controller, decimal Num, byte Stored)
        {
            ConfigUiHost Host = SamplePackage.Host("CFG_EVLALIN");
            SamplePackage.Item<SettingNumber>(Host, "NUM1").UserValue = Num.ToString();
            foreach (var Ds in Host.GetInfoForWrite().GetSectionData()) Ds.Bytes.CopyTo(Controller.Eeprom, Ds.StartAddress);
            Controller.Eeprom[32] = Stored;
            return Host;
        }

        [Fact]
        public void StoreSettingsFileFromStoreMenusConfiguratorTasksCallResetsAndSetsClock()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            ConfigUiHost Host = Image(Controller, 77, 5);
            ITask Write = ConfigUiHost.CreateWriteTask(Host);
            Write.Start(null, CancellationToken.None);
            var Sets = new List<Settings> { ((ITaskData)Write).GetSettings() };
            OptionsMenu.Create().ResetAfterStore = true;
            OptionsMenu.Create().StoreDateTime = true;
            Controller.Eeprom[33] = 0;

            var Stored = RunGroups(() => ConfiguratorTasks.ProgramAndWriteSettings(Entity.DeviceIdent, Entity.FirmwareFwVersion,
                Entity.DeviceIdent, null, Sets, null).Start()).Single();
            Assert.Equal(TaskResult.Finished, Stored.Item2);
            Assert.Equal(77, Controller.Eeprom[32]);
            Assert.Equal(1, Controller.Eeprom[33]);
            Assert.Equal(1, Controller.Resets);
            Assert.InRange((Controller.Clock - DateTime.Now).TotalSeconds, -60, 60);

            // Cancelled as it starts, the store ends at its password step and writes nothing.
            Controller.Eeprom[32] = 5;
            var Cancelled = RunGroups(() => ConfiguratorTasks.ProgramAndWriteSettings(Entity.DeviceIdent, Entity.FirmwareFwVersion,
                Entity.DeviceIdent, null, Sets, null).Start(), true).Single();
            Assert.Equal(TaskResult.Error, Cancelled.Item2);
            Assert.Equal((int)Err.CanceledByUiUser, Cancelled.Item1.ErrorCode);
            Assert.Equal(5, Controller.Eeprom[32]);
        }

        [Fact]
        public void StoreOneSettingAndFactoryDefaultsOfTabsControllerFromEntityViewsConfiguratorTasksCalls()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            ConfigUiHost Host = Image(Controller, 55, 20);
            Controller.Eeprom[33] = 0;
            OptionsMenu.Create().ResetAfterStore = false;
            OptionsMenu.Create().StoreDateTime = false;

            Assert.Equal(TaskResult.Finished, RunGroups(() => ConfiguratorTasks.StoreSettings(Host, Entity.DeviceIdent, "NUM1").Start()).Single().Item2);
            Assert.Equal(55, Controller.Eeprom[32]);
            Assert.Equal(0, Controller.Eeprom[33]);

            Assert.Equal(TaskResult.Finished, RunGroups(() => ConfiguratorTasks.LoadFactoryDefaults(Host.ConfigInfo, Entity.DeviceIdent)).Single().Item2);
            Assert.Equal(20, Controller.Eeprom[32]);
            Assert.Equal(1, Controller.Eeprom[33]);
            Assert.Equal(0, Controller.Resets);
        }

        /// <summary>
        /// The password window: gives the queued answers in turn, then cancels.
        /// </summary>
        private class Prompt : PasswordAuthenticator.IPrompt
        {
            public readonly Queue<string> Answers;
            public int Errors;

            public Prompt(params string[] Typed) { Answers = new Queue<string>(Typed); }

            public void Open(string ControllerModel, string SerialNumber, Action<bool, string> Callback)
            {
                string Typed = Answers.Count > 0 ? Answers.Dequeue() : null;
                Callback(Typed == null, Typed);
            }

            public void ShowPasswordError() { Errors++; }

            public void Close() { }
        }

        [Fact]
        public void PasswordStoredThroughItsSettingGoesOnWhenRightAndResetsToDefaultsAfterWrongOnes()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            ConfigUiHost Host = Image(Controller, 42, 42);
            SettingPassword Password = SamplePackage.Item<SettingPassword>(Host, "PW");
            Password.IsPasswordEnabled = true;
            Password.NumberOfTries = 3;
            SamplePackage.Item<SettingNumber>(Host, "PWNUM").UserValue = "1234";
            OptionsMenu.Create().ResetAfterStore = false;
            OptionsMenu.Create().StoreDateTime = false;
            Assert.Equal(TaskResult.Finished, RunGroups(() => ConfiguratorTasks.StoreSettings(Host, Entity.DeviceIdent).Start()).Single().Item2);
            byte[] PasswordBlock = Controller.Eeprom.Skip(184).Take(36).ToArray();

            var Right = new Prompt("0000", "1234");
            var Read = RunGroups(() => ConfiguratorTasks.ReadSettingsAndView(null, Entity.DeviceIdent, new PasswordAuthenticator(Right))).Single();
            Assert.Equal(1, Right.Errors);
            // Past the password and the read; the tab (EntityView's display step) is WPF.
            Assert.Equal(2, Read.Item1.CurrentTaskIndex);
            AssertSet(((ITaskData)Read.Item1.GetTask(1)).GetSettings(), 42, true);

            var Wrong = RunGroups(() => ConfiguratorTasks.ReadSettingsAndView(null, Entity.DeviceIdent, new PasswordAuthenticator(new Prompt("0000", "9999", "1111")))).Single();
            Assert.Equal(TaskResult.Error, Wrong.Item2);
            Assert.Equal((int)Err.ActionForcedByAuthentication, Wrong.Item1.ErrorCode);
            Assert.Equal(0, Wrong.Item1.CurrentTaskIndex);
            Assert.Equal(20, Controller.Eeprom[32]);

            // Firmware that no configuration knows has no defaults to go back to: the wrong
            // answers fail the read as a wrong password.
            int Serial = Interlocked.Increment(ref _NextSerial);
            var Unknown = SimulatedDevices.PlugHid(0x0001, Serial, 1, 0, 9, 0, 0);
            _Plugged.Add(Unknown);
            PasswordBlock.CopyTo(Unknown.Eeprom, 184);
            DeviceEntity Bare = null;
            WaitFor(() => (Bare = DeviceEntity.DeviceList.FirstOrDefault(d => d.SerialNumber == Serial.ToString())) != null
                && Bare.Status == DeviceStatus.NoConfig);
            var Refused = RunGroups(() => ConfiguratorTasks.ReadSettingsAndView(null, Bare.DeviceIdent, new PasswordAuthenticator(new Prompt("0000", "9999", "1111")))).Single();
            Assert.Equal(TaskResult.Error, Refused.Item2);
            Assert.Equal(TaskError.PASSWORD_INVALID, Refused.Item1.ErrorCode);
        }

        [Fact]
        public void EventLogFromEventLogMenusConfiguratorTasksCallReadsTheEntries()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            // First event 0, two events, 0 links to 1; Start 3 May 14:05, Stop 4 May 9:30.
            new byte[] { 0, 2, 0xFF, 1, 0xFF, 0xFF, 1, 5, 3, 14, 5, 2, 5, 4, 9, 30 }.CopyTo(Controller.Eeprom, 240);
            Func<EventLogHandler> ReadLog = () =>
            {
                TaskGroup Group = null;
                EventHandler Started = (Sender, e) => Group = (TaskGroup)Sender;
                Ui.Run(() =>
                {
                    TaskGroup.Started += Started;
                    ConfiguratorTasks.ReadEventLog(new List<DeviceIdent> { Entity.DeviceIdent });
                    TaskGroup.Started -= Started;
                });
                var Handler = (EventLogHandler)Group.GetTask(1);
                // The tab (EventLogView, the group's last step) is WPF: its start is the one failure.
                WaitFor(() => Handler.IsComplete() && Ui.Errors.Count == 1, true);
                Exception Tab;
                Assert.True(Ui.Errors.TryDequeue(out Tab) && Tab.ToString().Contains("Presentation"));
                Assert.Equal(TaskResult.Finished, Handler.TaskStatus());
                return Handler;
            };

            var Log = ReadLog().EventLog;
            Assert.Equal(new[] { "Start", "Stop" }, Log.Select(e => e.GetData("Title")));
            Assert.Equal(new[] { "14", "9" }, Log.Select(e => e.GetData("Hour")));
            Assert.Equal(new[] { "5", "30" }, Log.Select(e => e.GetData("Minute")));

            // A count beyond the layout's two events shows no entries.
            Controller.Eeprom[241] = 3;
            Assert.Empty(ReadLog().EventLog);
        }

        [Fact]
        public void LiveDataThroughDeviceEntityGetDataAsDataLoggingViewShowsIt()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            var Live = new byte[63];
            Live[27] = 0x98; Live[28] = 0x3A;    // engine speed 1500.0 RPM
            Controller.LiveData[0xC0] = Live;
            DeviceIdent Ident = Entity.DeviceIdent;

            WaitFor(() => (DeviceEntity.GetData(Ident) ?? "").Contains("Engine Speed:          1500 RPM"));

            // A controller no longer listed has no data.
            Ui.Run(() => Entity.Close());
            Assert.Null(Ui.Get(() => DeviceEntity.GetData(Ident)));
        }

        /// <summary>
        /// The dump files go where the user browsed to in the picker (MemoryDumpMenuView's).
        /// </summary>
        private static string DumpPath(string Name)
        {
            FileSavePickerView Picker = FileSavePickerView.Create("dump", 1);
            Picker.DesktopLocation = false;
            Picker.MyDocumentsLocation = false;
            typeof(FileSavePickerView).GetField("_BrowsePath", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Picker, SamplePackage.Root);
            Picker.FileName = Name;
            return Path.Combine(SamplePackage.Root, Name + ".dump");
        }

        [Fact]
        public void MemoryDumpAndWriteBackFromMemoryDumpMenusConfiguratorTasksCalls()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            // beyond the password block (184..219), which stays blank: no password
            for (int i = 220; i < 0x2000; i++) Controller.Eeprom[i] = (byte)(i * 7);
            var Devices = new List<DeviceIdent> { Entity.DeviceIdent };

            string DumpFile = DumpPath("dump" + Entity.SerialNumber);
            Assert.Equal(TaskResult.Finished, RunGroups(() => ConfiguratorTasks.ReadAllEepromAndConvertToHex(Devices)).Single().Item2);
            var Dump = new SettingsPackageIo(DumpFile).GetDataDump().GetSectionData(EMemType.Mem, 0);
            Assert.Equal(Controller.Eeprom, DataSegment.GetBytes(Dump, 0, 0x2000));

            // A small dump written back lands in the controller's memory.
            var Small = new Mem();
            Small.Add(new DataSegment(300, 4, 1, 2, 3, 4), EMemType.Mem, 0);
            var Pack = new SettingsPackageIo();
            Pack.AddDataDump(Small);
            File.WriteAllBytes(DumpFile, Pack.GetPackage().ToArray());
            Assert.Equal(TaskResult.Finished, RunGroups(() => ConfiguratorTasks.ReadHexFileAndStore(Devices, new FileIO(DumpFile))).Single().Item2);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, Controller.Eeprom.Skip(300).Take(4));
        }

        /// <summary>
        /// Two GSC400s plugged together and an EvlaLin controller: each is listed ready with its
        /// configuration under the serial it reports, and a read of each gives its own setting at
        /// EEPROM 32 (NUM1 of the EvlaLin configuration, NUM2 of the GSC400 one).
        /// </summary>
        [Fact]
        public void Gsc400sAndHidControllerAreListedReadyUnderTheirOwnSerialsAndReadTheirOwnValues()
        {
            DeviceEntity Hid;
            Plug(out Hid).Eeprom[32] = 41;
            var Serials = new[] { "7700001", "7700002" };
            try
            {
                for (int i = 0; i < 2; i++) FTD2XX_NET.SimulatedGsc400.Plug("GSCJ000" + i, 1, 2, 1, 0, 0xFF, Serials[i]).Memory[32] = (byte)(42 + i);
                var Entities = new List<DeviceEntity> { Hid };
                foreach (string Serial in Serials)
                {
                    DeviceEntity Found = null;
                    WaitFor(() => (Found = DeviceEntity.DeviceList.FirstOrDefault(d => d.SerialNumber == Serial)) != null && Found.Status == DeviceStatus.Ready);
                    Assert.Equal(int.Parse(Serial), Found.DeviceIdent.SerialNumber);
                    Assert.Equal("CFG_GSC400", Found.ConfigSrc.ConfigInfo.Key);
                    Entities.Add(Found);
                }
                Assert.Equal(3, Entities.Select(e => e.DeviceId).Distinct().Count());

                var Read = RunGroups(() => ConfiguratorTasks.ReadSettingsAndView(null, Entities.Select(e => e.DeviceIdent).ToList()));
                for (int i = 0; i < 3; i++)
                {
                    ConfigUiHost Host = SamplePackage.Host(Entities[i].ConfigSrc.ConfigInfo.Key);
                    Host.Update(((ITaskData)Read[i].Item1.GetTask(1)).GetSettings());
                    Assert.Equal(41 + i, SamplePackage.Item<SettingNumber>(Host, i == 0 ? "NUM1" : "NUM2").Value);
                }
            }
            finally
            {
                for (int i = 0; i < 2; i++) FTD2XX_NET.SimulatedGsc400.Unplug("GSCJ000" + i);
            }
        }

        /// <summary>
        /// A factory-defaults store started while its controller is away waits through the
        /// driver's reconnect (the scheduler's Resumed) and finishes on the controller plugged back.
        /// </summary>
        [Fact]
        public void FactoryDefaultsStoreThatMeetsAReconnectFinishes()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            OptionsMenu.Create().ResetAfterStore = false;
            SimulatedDevices.Unplug(Controller);
            WaitFor(() => Entity.Status == DeviceStatus.Removed);

            SimulatedDevices.HidController Back = null;
            var Stored = RunGroups(() =>
            {
                ConfiguratorTasks.LoadFactoryDefaults(Entity.ConfigSrc.ConfigInfo, Entity.DeviceIdent);
                _Plugged.Add(Back = SimulatedDevices.PlugHid(0x0001, Controller.Serial, 1, 0, 1, 0, 0));
            }).Single();
            Assert.Equal(TaskResult.Finished, Stored.Item2);
            Assert.Equal(20, Back.Eeprom[32]);
        }
    }
}
