using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.GUI.ViewModels.TaskGroupGui;
using EvlaLinConfigurator.Library;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.UiCore.ConfigMng;
using IxriLix.Support;
using Xunit;
using EvlaLinConfigurator.UiCore;
using ZenteVel.Devices;
using ZenteVel.FileAccess.Package;
using ZenteVel.Main.Tasks;
using ZenteVel.Versioning;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.DFU;
using ZenteVel.Setting;
using ZenteVel.Tasks;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    /// <summary>
    /// The firmware jobs, on the device jobs' UI thread and simulated controllers: the image goes
    /// through PlaceDeviceInDfuModeTask, LoadBootloaderTask, Dfu and LeaveDfuModeTask into the
    /// simulated bootloader's flash.
    /// </summary>
    public partial class DeviceJobsTests
    {
        private static readonly byte[] Firmware = Enumerable.Range(0, 40).Select(i => (byte)(i * 7 + 1)).ToArray();

        /// <summary>
        /// A .dfu file (one element at the flash start) for the given VID and PID, firmware 1.00.
        /// </summary>
        private static byte[] DfuBytes(ushort Vid = 0x0483, ushort Pid = 0xDF11)
        {
            return TestDfu.Bytes(Vid, Pid, new DfuImageElement(0x08000000, Firmware.Length, Firmware));
        }

        /// <summary>
        /// An image file as the image editor saves it: the controller's settings and the firmware.
        /// </summary>
        private static string ImageFile(SimulatedDevices.HidController Controller, decimal Num)
        {
            var Pack = new SettingsPackageIo();
            Pack.AddMainSettings(SettingsFactory.SerializeSettingsToXmlStream(Set(Image(Controller, Num, 0))));
            Pack.SaveFirmware("fw.dfu", new MemoryStream(DfuBytes()), "R_0483_DF11_1");
            string Path = System.IO.Path.Combine(SamplePackage.Root, "fw" + Num + ".image");
            File.WriteAllBytes(Path, Pack.GetPackage().ToArray());
            return Path;
        }

        private static Settings Set(ConfigUiHost Host)
        {
            ITask Write = ConfigUiHost.CreateWriteTask(Host);
            Write.Start(null, CancellationToken.None);
            return ((ITaskData)Write).GetSettings();
        }

        private static void AssertProgrammed(SimulatedDevices.HidController Controller, Tuple<TaskGroup, TaskResult> Group, decimal Num)
        {
            Assert.Equal(TaskResult.Finished, Group.Item2);
            Assert.Equal(Firmware, Controller.Flash.Take(Firmware.Length));
            Assert.Equal(Num, Controller.Eeprom[32]);
            Assert.False(Controller.InDfu);
        }

        [Fact]
        public void FirmwareUpdateFromProgramMenusConfiguratorTasksCallProgramsKeepsSettingsAndResets()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            Image(Controller, 66, 66);
            OptionsMenu.Create().ResetAfterStore = true;
            OptionsMenu.Create().StoreDateTime = false;
            string Path = System.IO.Path.Combine(SamplePackage.Root, "fw.dfu");
            File.WriteAllBytes(Path, DfuBytes());
            DfuFile Dfu = DfuUtil.OpenDfu(Path);
            // Firmware that starts with blank settings: the EEPROM is erased while in DFU mode.
            var Erase = new Thread(() =>
            {
                while (!Controller.InDfu) Thread.Sleep(5);
                for (int i = 32; i < 312; i++) Controller.Eeprom[i] = 0xFF;
            });
            Erase.Start();

            var Group = RunGroups(() => ConfiguratorTasks.ProgramDfu(Entity.DeviceIdent, Entity.FirmwareFwVersion, Entity.DeviceIdent,
                Dfu, true, true, new RebootDeviceInDfuView()).Start()).Single();
            AssertProgrammed(Controller, Group, 66);
            Assert.Equal(1, Controller.Resets);
        }

        [Fact]
        public void StoreImageFileWithTwoSettingsPartsFromStoreMenusConfiguratorTasksCallProgramsFirmwareAndStoresAndResetsEach()
        {
            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            var Package = new SettingsPackageIo(ImageFile(Controller, 88));
            // The controller that the image's firmware is for, as the menu and /program find it.
            PackFirmwareInfo Info = Package.GetFirmwareInfo();
            Assert.Equal("EVLALIN", ConfigManifestMng.Get().GetDevice(Info._Vid, Info._Pid).Key);
            ConfigUiHost Second = SamplePackage.Host("CFG_EVLALIN");
            SamplePackage.Item<SettingNumber>(Second, "NUM1").UserValue = "89";
            List<Settings> Parts = Package.GetAllSettingsOc();
            Parts.Add(Set(Second));
            OptionsMenu.Create().ResetAfterStore = true;
            OptionsMenu.Create().StoreDateTime = false;
            var Dfu = new DfuFile(Package.GetFirmware());
            Dfu.Init();

            var Group = RunGroups(() => ConfiguratorTasks.ProgramAndWriteSettings(Entity.DeviceIdent, Entity.FirmwareFwVersion,
                Entity.DeviceIdent, Dfu, Parts, new RebootDeviceInDfuView()).Start()).Single();
            AssertProgrammed(Controller, Group, 89);
            Assert.Equal(2, Controller.Resets);
        }

        /// <summary>
        /// The program menu's checks on a picked .dfu file (ProgramMenu.ValidateFile and OkIsChecked,
        /// whose menu is WPF): a file for the controller passes, one for another vendor's device or
        /// for a model the package does not know is refused.
        /// </summary>
        [Fact]
        public void ProgramMenusChecksRefuseDfuFileForAnotherDevice()
        {
            DeviceEntity Entity;
            Plug(out Entity);
            string Path = System.IO.Path.Combine(SamplePackage.Root, "other.dfu");
            Func<ushort, ushort, DfuFile> Open = (Vid, Pid) =>
            {
                File.WriteAllBytes(Path, DfuBytes(Vid, Pid));
                return DfuUtil.OpenDfu(Path);
            };
            DfuFile Own = Open(0x0483, 0xDF11), Foreign = Open(0x0403, 0x6001), Unknown = Open(0x0483, 0xBEEF);
            Assert.True(Own.IsDfuFileValid(Entity.VID) && Entity.DeviceInfo.Contains(Own.VID, Own.PID));
            // Its firmware has a configuration ranked as supported (20 and up), so no warning.
            DeviceMng Mng = DeviceMng.Create(ConfigManifestMng.Get().GetDevice(Own.VID, Own.PID).Key);
            Assert.True(ConfigManifestMng.Get().GetConfigs(Mng.Key, Mng.GetMemoryMapVersion(Own.Version))[0].Rank >= 20);
            Assert.True(Foreign.IsDfuFileValid());
            Assert.False(Foreign.IsDfuFileValid(Entity.VID));
            Assert.True(Unknown.IsDfuFileValid(Entity.VID));
            Assert.False(Entity.DeviceInfo.Contains(Unknown.VID, Unknown.PID));
            Assert.Null(ConfigManifestMng.Get().GetDevice(Unknown.VID, Unknown.PID));
        }

        /// <summary>
        /// The bootloader image of a firmware manifest entry.
        /// </summary>
        private class Entry : IManifestPackageEntryRead
        {
            public MemoryStream OpenSync() { return new MemoryStream(DfuBytes()); }
        }

        /// <summary>
        /// A firmware whose bootloader must be loaded first (required above app 0.50), with no
        /// controller in DFU mode to take it, ends with the bootloader error rather than going on;
        /// a damaged image, run through the firmware steps that put the bootloader step first, ends
        /// with its own code. So neither the firmware jobs nor the unattended session take a failed
        /// programming for a success.
        /// </summary>
        [Fact]
        public void BootloaderLoadThatFailsAndDamagedImageEndWithTheirErrorCodes()
        {
            var Firmwares = new FwManifestMng();
            var Bootloader = new FwManifestDef { FirmwareType = FwType.Bootloader, DeviceKeys = { "EVLALIN" } };
            Bootloader.AddInstallTip(new InstallReq(InstallType.Required, new FwInstallCompare("EVLALIN", FwType.App, new FwVersion("0.50"))));
            Bootloader.AddFileAccess(new Entry());
            Firmwares.Add(Bootloader);
            var Id = new DeviceIdent("EVLALIN", 1);
            Func<ITask, Tuple<TaskGroup, TaskResult>> Run = Task =>
            {
                var Group = new TaskGroup(null);
                Group.AddTask(Task, "Programming.");
                return RunGroups(Group.Start).Single(g => g.Item1 == Group);
            };
            var Load = Run(new LoadBootloaderTask(Id, new FwVersion("0.40"), Id, new FwVersion("1.00"), Firmwares, DeviceEntity.Factory));
            Assert.Equal(TaskResult.Error, Load.Item2);
            Assert.Equal(TaskError.BOOTLOADER_DOWNLOAD_FAILED, Load.Item1.ErrorCode);

            DeviceEntity Entity;
            var Controller = Plug(out Entity);
            byte[] Damaged = DfuBytes();
            Damaged[300]++;
            var Dfu = new DfuFile(new MemoryStream(Damaged));
            Dfu.Init();
            var Program = RunGroups(() => ConfiguratorTasks.ProgramAndWriteSettings(Entity.DeviceIdent, Entity.FirmwareFwVersion,
                Entity.DeviceIdent, Dfu, new List<Settings>(), new RebootDeviceInDfuView()).Start()).Single();
            // Left in DFU mode, it would be a second DFU device for the other firmware tests.
            SimulatedDevices.Unplug(Controller);
            Assert.Equal(TaskResult.Error, Program.Item2);
            Assert.Equal((int)DfuError.ImageValidationFailed, Program.Item1.ErrorCode);
            Assert.NotEqual(Firmware, Controller.Flash.Take(Firmware.Length));
        }
    }
}
