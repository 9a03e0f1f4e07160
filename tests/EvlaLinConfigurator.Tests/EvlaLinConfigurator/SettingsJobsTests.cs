/*
 * Tests settings jobs on the sample package's two configurations. They cover what the package
 * loads, a save-and-read round trip through a package file, number range errors, trigger
 * visibility and the group picker. They also cover XML sets that are refused, a J1939 data
 * handler, the display of imperial units, conversion between configurations and the opening of a
 * plain zip. Each test builds its own hosts through SamplePackage.Host, so values set in one test
 * never reach another. SaveAndRead follows SaveSettingsTask without its preview export and fails
 * the test unless the read finishes.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.DataHandlers;
using Xunit;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Number.Errors;
using ZenteVel.ConfigSettings.Settings.TimeZone;
using ZenteVel.DataHandlers;
using ZenteVel.Package.Manifest;
using ZenteVel.FileAccess;
using ZenteVel.Setting;
using ZenteVel.Units;
using ZenteVel.Tasks;
using static EvlaLinConfigurator.Tests.EvlaLinConfigurator.SamplePackage;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    public class SettingsJobsTests
    {
        [Fact]
        public void SamplePackageGivesBothConfigurationsAndDevices()
        {
            Load();
            ConfigManifestMng Mng = ConfigManifestMng.Get();
            // Both configurations and both devices of the sample package are loaded; they are
            // sorted because load order is not pinned.
            Assert.Equal(new[] { "CFG_EVLALIN", "CFG_GSC400" }, Mng.Configs.Select(c => c.Key).OrderBy(k => k));
            Assert.Equal(new[] { "EVLALIN", "GSC400" }, Mng.GetAllDeviceKeys().OrderBy(k => k));
            Assert.NotNull(Mng.GetConfigIo("CFG_GSC400"));
        }

        /// <summary>
        /// Writes the host's settings into a .settings package file as SaveSettingsTask does (its
        /// HTML preview exporter checks for SettingSender, a type Mono cannot load, so the task
        /// itself runs only on Windows) and reads the file back through ReadSettingsTask.
        /// </summary>
        private static Settings SaveAndRead(ConfigUiHost Host, string FilePath)
        {
            ITask Write = ConfigUiHost.CreateWriteTask(Host);
            // The write task's settings are taken right after Start returns, with no wait on an
            // update.
            Write.Start(null, CancellationToken.None);
            var Pack = new SettingsPackageIo();
            Pack.AddMainSettings(SettingsFactory.SerializeSettingsToXmlStream(((ITaskData)Write).GetSettings()));
            Assert.Equal(FileIoErrorEnum.NoError, new FileIO(FilePath).SaveSync(Pack.GetPackage()));
            var Read = new ReadSettingsTask(new FileIO(FilePath));
            Read.Start(null, CancellationToken.None);
            // A read that does not finish fails here rather than as a missing value later.
            Assert.Equal(TaskResult.Finished, Read.TaskStatus());
            return Read.GetSettings();
        }

        [Fact]
        public void DefaultSetSavedToSettingsFileReadsBackEqual()
        {
            ConfigUiHost Host = SamplePackage.Host("CFG_EVLALIN");
            Item<SettingNumber>(Host, "NUM1").UserValue = "42";
            Item<SettingBool>(Host, "BOOL1").Option1Checked = true;
            Item<SettingText>(Host, "TEXT1").UserText = "PUMP 7";
            SettingTimeZone Zone = Item<SettingTimeZone>(Host, "TZ1");
            // The first zone listed with a +330 minute offset is picked, and its Id is what the
            // round trip compares.
            Zone.SelectedTimeZone = Zone.TimeZones.First(z => z.BaseUtcOffset.TotalMinutes == 330);
            string FilePath = Path.Combine(Root, "saved.settings");

            // A fresh host gets values only from the file, so matching values prove the round
            // trip.
            ConfigUiHost Back = SamplePackage.Host("CFG_EVLALIN");
            Back.Update(SaveAndRead(Host, FilePath));

            Assert.Equal(42m, Item<SettingNumber>(Back, "NUM1").Value);
            Assert.True(Item<SettingBool>(Back, "BOOL1").Option1Checked);
            Assert.Equal("PUMP 7", Item<SettingText>(Back, "TEXT1").UserText);
            Assert.Equal(Zone.SelectedTimeZone.Id, Item<SettingTimeZone>(Back, "TZ1").SelectedTimeZone.Id);
            Assert.Equal("CFG_EVLALIN", Back.GetSettings().GetConfigInfo.Key);
        }

        [Fact]
        public void NumberOutOfRangeIsRefusedWithItsError()
        {
            SettingNumber Num = Item<SettingNumber>(SamplePackage.Host("CFG_EVLALIN"), "NUM1");
            // Entering 150 is refused with the high-range error, and the value stays at its
            // default of 20; entering -1 gives the low-range error.
            Num.UserValue = "150";
            Assert.IsType<SetNumOutOfRangeHighError>(Num.Error);
            Assert.Equal(20m, Num.Value);
            Num.UserValue = "-1";
            Assert.IsType<SetNumOutOfRangeLowError>(Num.Error);
        }

        [Fact]
        public void TriggerHidesSettingWhileConditionHolds()
        {
            ConfigUiHost Host = SamplePackage.Host("CFG_EVLALIN");
            // NUM1 is visible by default, hidden while BOOL1's first option is checked, and shown
            // again once the second option is checked.
            Assert.True(Item<SettingNumber>(Host, "NUM1").IsVisible);
            Item<SettingBool>(Host, "BOOL1").Option1Checked = true;
            Assert.False(Item<SettingNumber>(Host, "NUM1").IsVisible);
            Item<SettingBool>(Host, "BOOL1").Option2Checked = true;
            Assert.True(Item<SettingNumber>(Host, "NUM1").IsVisible);
            // the group picker's removal disables the switch of the group, which turns it off
            Item<SettingBool>(Host, "BOOL1").SetVal(PropertyId.Command_Standard_Disable, null);
            Assert.False(Item<SettingNumber>(Host, "NUM1").IsVisible);
        }

        [Fact]
        public void GroupPickerShowsAGroupWhileItsSwitchIsOnAndHidesItWhenRemoved()
        {
            ConfigUiHost Host = SamplePackage.Host("CFG_EVLALIN");
            GroupPickerUiItem Picker = Item<GroupPickerUiItem>(Host, "GP1");
            Item<SettingBool>(Host, "GPA_EN").Option2Checked = true;
            // The children are rebuilt only by CanDoDeviceUpdate, so it runs after each change.
            // With GPA_EN on the picker shows GPA; after the remove command the list is empty.
            Picker.CanDoDeviceUpdate();
            Assert.Equal(new[] { "GPA" }, Picker.UiChildren.Select(c => c.Item[0].Key));
            ((System.Windows.Input.ICommand)Picker.UiChildren[0].CGroupPickerRemoveChild).Execute(null);
            Picker.CanDoDeviceUpdate();
            Assert.Empty(Picker.UiChildren);
        }

        [Theory]
        [InlineData("<Settings ConfigKey=\"K\"><Setting Value=\"1\"/></Settings>")]
        [InlineData("<Settings ConfigKey=\"K\"><Setting Key=\"A\" Key=\"B\"/></Settings>")]
        public void ASettingWithoutKeyOrWithARepeatedAttributeIsRefused(string Xml)
        {
            var Factory = new SettingsFactory();
            // CreateSettingsFromXmlStream still returns true; the refusal shows only as null
            // Settings. The second input also repeats an attribute, so it is not well-formed XML.
            Assert.True(Factory.CreateSettingsFromXmlStream(new MemoryStream(Encoding.UTF8.GetBytes(Xml))));
            Assert.Null(Factory.Settings);
        }

        [Fact]
        public void J1939SpnMarkedUncorrectableKeepsItsNumber()
        {
            // CmBit gives 2, neither correctable form: the SPN is read as it stands.
            var Handler = new DataHandlerFactory(new List<XElement> { XElement.Parse(
                "<J1939SpnHandler><CmBit><ValDataHandler><Val Gain='0' Offset='2'/></ValDataHandler></CmBit></J1939SpnHandler>") });
            // The three bytes are taken lowest first: 0x15, 0x08, 0x05 give 0x050815, left
            // uncorrected.
            Assert.Equal(0x050815, ValConvert.ToInt(Handler.Convert(null, null, new ByteArrayVal(new byte[] { 0x15, 0x08, 0x05 }))));
        }

        [Fact]
        public void UsUnitsShowCelsiusSettingInFahrenheitAndStoreItInCelsius()
        {
            Load();
            OptionsMenu Options = OptionsMenu.Create();
            Assert.Contains("OptMenu_Units_Imperial", Options.UnitOptions);
            // The imperial choice is restored in finally, because the option is shared by every
            // host.
            Options.SelectedUnitType = "OptMenu_Units_Imperial";
            try
            {
                SettingNumber Num = Item<SettingNumber>(SamplePackage.Host("CFG_EVLALIN"), "NUM1");
                Assert.Equal("F", Num.UserUnits);
                // The Celsius default of 20 shows as 68 F (20 × 9/5 + 32). Entering 86 F stores 30
                // C, since (86 − 32) × 5/9 = 30.
                Assert.Equal(68m, decimal.Parse(Num.UserValue));
                Num.UserValue = "86";
                Assert.Equal(30m, Num.Value);
                // ConvertUnits returns false for units with no conversion, such as C to PSI.
                Assert.False(UnitConverter.ConvertUnits(1, "C", "PSI", out double Ignored));
            }
            finally
            {
                Options.SelectedUnitType = "OptMenu_Units_LetConfigDecide";
            }
        }

        [Fact]
        public void SetConvertedToOtherConfigurationKeepsConvertedValue()
        {
            ConfigUiHost Old = SamplePackage.Host("CFG_EVLALIN");
            Item<SettingNumber>(Old, "NUM1").UserValue = "42";
            Item<SettingText>(Old, "TEXT1").UserText = "PUMP 7";
            ConfigUiHost New = SamplePackage.Host("CFG_GSC400");
            // The set is taken straight from the old host with no write task; NUM1 lands in NUM2
            // and TEXT1 keeps its text.
            New.Update(Old.GetSettings());
            Assert.Equal(42m, Item<SettingNumber>(New, "NUM2").Value);
            Assert.Equal("PUMP 7", Item<SettingText>(New, "TEXT1").UserText);
        }

        [Fact]
        public void PlainZipWithSettingsXmlOpensAndBecomesPackage()
        {
            ConfigUiHost Host = SamplePackage.Host("CFG_EVLALIN");
            Item<SettingNumber>(Host, "NUM1").UserValue = "42";
            var Zip = new MemoryStream();
            using (var Z = new Ionic.Zip.ZipFile())
            {
                // The zip holds only Settings.xml, with none of a package's own entries.
                Z.AddEntry("Settings.xml", SettingsFactory.SerializeSettingsToXmlStream(Host.GetSettings()));
                Z.Save(Zip);
            }
            var Pack = new SettingsPackageIo(Zip);
            Settings Main = Pack.GetMainSettings();
            Assert.Equal("42", Main["NUM1"]["Value"]);
            // Reopening the rewritten bytes shows that the package now carries
            // [Content_Types].xml.
            using (var Z = Ionic.Zip.ZipFile.Read(new MemoryStream(Pack.GetPackage().ToArray())))
                Assert.True(Z.ContainsEntry("[Content_Types].xml"));
        }
    }
}
