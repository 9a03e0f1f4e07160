/*
 * Tests the start menu's and the settings tab's file jobs without their WPF views, by running the
 * tasks that the commands chain and checking the view models that need no WPF. Run starts one
 * task, optionally after a source task, and blocks until the task reports an update. Chaining a
 * write task into CreateTask this way mirrors how a TaskGroup step passes data on.
 * WriteSettingsFile takes a host's set through the write task, can rename its configuration key,
 * and saves it as a package under SamplePackage.Root. The open, import and image-edit tests then
 * read those files back. Tests that change the shared options or app settings put them back in a
 * finally block.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.GUI.ViewModels.Common;
using EvlaLinConfigurator.GUI.ViewModels.SettingsTab;
using EvlaLinConfigurator.GUI.ViewModels.StartMenu.Open_Menu;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Library.SettingsFile;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using Xunit;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigMng;
using ZenteVel.Devices;
using ZenteVel.FileAccess;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using static EvlaLinConfigurator.Tests.EvlaLinConfigurator.SamplePackage;

namespace EvlaLinConfigurator.Tests.EvlaLinConfigurator
{
    /// <summary>
    /// The file jobs of the start menu and the settings tab, run through the tasks that their
    /// commands chain (the views themselves are WPF, which Mono lacks).
    /// </summary>
    public class FileJobsTests
    {
        /// <summary>
        /// Starts the task after its source and waits for it, as a TaskGroup step runs.
        /// </summary>
        private static T Run<T>(T Task, ITask Source = null) where T : ITask
        {
            // The event is set by the task's first Update, so Run returns once the task has
            // reported at least once.
            var Done = new ManualResetEventSlim();
            // The handler is attached before Start so that an update raised during Start itself is
            // not missed.
            Task.Update += (s, e) => Done.Set();
            // Source is null for a first step; the conversion test passes the finished write task
            // here, so the started task can take its settings.
            Task.Start(Source, CancellationToken.None);
            // The 10 second limit makes a task that never reports fail the test instead of hanging
            // it.
            Assert.True(Done.Wait(10000));
            return Task;
        }

        /// <summary>
        /// A .settings package of the host's set, as SaveSettingsTask writes it (less its HTML
        /// preview, whose exporter Mono cannot load).
        /// </summary>
        private static string WriteSettingsFile(ConfigUiHost Host, string Name, string ConfigKey = "CFG_EVLALIN")
        {
            // The name gets the settings extension, so "open" becomes open.settings in the test
            // folder.
            string FilePath = Path.Combine(Root, Name + "." + Settings.GetExtension());
            var Pack = new SettingsPackageIo();
            // The write task gives the host's current set, which is serialized and read as text so
            // that its key can be swapped.
            string Xml = new StreamReader(SettingsFactory.SerializeSettingsToXmlStream(((ITaskData)Run(ConfigUiHost.CreateWriteTask(Host))).GetSettings())).ReadToEnd();
            // Only the quoted value is replaced, so ConfigKey "CFG_OLD" gives a file claiming an
            // unknown configuration. With the default key the XML is unchanged.
            Pack.AddMainSettings(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(Xml.Replace("\"CFG_EVLALIN\"", "\"" + ConfigKey + "\""))));
            // The save has to succeed here, so that a failed write is not mistaken later for a
            // read failure.
            Assert.Equal(FileIoErrorEnum.NoError, new FileIO(FilePath).SaveSync(Pack.GetPackage()));
            return FilePath;
        }

        /// <summary>
        /// Num is a string set as user input, so it is parsed and checked like a typed value.
        /// </summary>
        private static ConfigUiHost HostWith(string Num)
        {
            ConfigUiHost Host = SamplePackage.Host("CFG_EVLALIN");
            Item<SettingNumber>(Host, "NUM1").UserValue = Num;
            return Host;
        }

        [Fact]
        public void OpenReadsTheFileSetAndRefusesAFileThatIsNotAPackage()
        {
            // A package written from a host with NUM1 at 42 reads back with the same key, and the
            // value comes back as the string "42".
            var Read = Run(new ReadSettingsTask(new FileIO(WriteSettingsFile(HostWith("42"), "open"))));
            Assert.Equal(TaskResult.Finished, Read.TaskStatus());
            Assert.Equal("CFG_EVLALIN", Read.GetConfigInfo().Key);
            Assert.Equal("42", Read.GetSettings()["NUM1"]["Value"]);

            string Text = Path.Combine(Root, "notes.settings");
            // A text file with the settings extension checks that the reader looks at the content,
            // not the name.
            File.WriteAllText(Text, "not a package");
            Read = Run(new ReadSettingsTask(new FileIO(Text)));
            Assert.Equal(TaskResult.Error, Read.TaskStatus());
            // The refusal is pinned to error code 1000, and afterwards the task offers no
            // settings.
            Assert.Equal(1000, Read.GetError);
            Assert.False(Read.IsSettingsAvailable());
        }

        /// <summary>
        /// InvalidConfigPromptTask's other branch: the file's configuration is in no package, so
        /// ConvertUnsupportedSettingsFile offers, through NewConfigPicker, those of its devices and
        /// memory map, and the one picked takes the set.
        /// </summary>
        [Fact]
        public void OpenOfAnUnsupportedConfigurationConvertsIntoThePickedOne()
        {
            // The file claims CFG_OLD, and the next line confirms that no loaded package provides
            // it.
            var Read = Run(new ReadSettingsTask(new FileIO(WriteSettingsFile(HostWith("42"), "old", "CFG_OLD"))));
            Assert.Null(ConfigSource.GetConfig(Read.GetConfigInfo().Key));
            ConfigXmlInfo Info = (ConfigXmlInfo)Read.GetSettings().GetInfo;
            // The filter is built from the file's own device keys and memory map, cut off at the
            // first memory-map version recorded in the file.
            var Filter = new DeviceCollectionFilter(Info.DeviceKeys);
            Filter.SetMemoryMapVersionCutoff(Info.MemoryMap, Info.MemMapVersions[0]);
            string Picked = null;
            // Here the callback records a key on selection, whatever its Immediate flag.
            var Picker = new NewConfigPicker((Key, Immediate) => Picked = Key, Filter);
            // Only CFG_EVLALIN passes the filter, so the other loaded configuration is not
            // offered.
            Assert.Equal(new[] { "CFG_EVLALIN" }, Picker.Configs.Select(c => c.ConfigKey));
            Picker.SelectedConfig = Picker.Configs[0];

            // A host of the picked configuration takes the old set, keeping NUM1 at 42 under the
            // new key.
            ConfigUiHost Host = ConfigUiHostFactory.Create(Picked);
            Host.Update(Read.GetSettings());
            Assert.Equal("CFG_EVLALIN", Host.GetSettings().GetConfigInfo.Key);
            Assert.Equal("42", Host.GetSettings()["NUM1"]["Value"]);
        }

        [Fact]
        public void StartMenuShowsTheSelectedJobAndTheAboutBoxTheVersion()
        {
            // The views read the shared app settings and packages, so the setup is loaded first.
            Load();
            StartMenuView Menu = StartMenuView.Create();
            // The order is pinned because the test selects by index: 3 is Options and 4 is About.
            Assert.Equal(new[] { "Open", "New", "Edit image file", "Options", "About", "Report a problem" }, Menu.Items.Select(i => i.Name));
            Assert.IsType<StartMenuAction>(Menu.Content);
            Menu.SelectedItem = Menu.Items[3];
            // Assert.Same shows that the menu shows the single options instance that
            // OptionsMenu.Create returns.
            Assert.Same(OptionsMenu.Create(), Menu.Content);
            Menu.SelectedItem = Menu.Items[4];
            var About = (AboutMenu)Menu.Content;
            Assert.Equal("Configurator Version:", About.VersionPreAmble);
            // The version text is only required to be present, not to have a particular value.
            Assert.False(string.IsNullOrEmpty(About.ConfigVersion));
        }

        [Fact]
        public void NewFromTheStartMenuTreeGivesTheDefaultSet()
        {
            Load();
            var Picked = new List<string>();
            // Only immediate callbacks are recorded, so plain selection adds nothing.
            var Picker = new NewConfigPicker((Key, Immediate) => { if (Immediate) Picked.Add(Key); }, new DeviceCollectionFilter());
            // The keys are sorted because the picker's order is not what is tested.
            Assert.Equal(new[] { "CFG_EVLALIN", "CFG_GSC400" }, Picker.Configs.Select(c => c.ConfigKey).OrderBy(k => k));
            // selecting only marks; the node's "new" button opens
            Picker.SelectedConfig = Picker.Configs.First(c => c.ConfigKey == "CFG_GSC400");
            ((System.Windows.Input.ICommand)Picker.Configs.First(c => c.ConfigKey == "CFG_EVLALIN").CNewButton).Execute(null);
            // Selecting CFG_GSC400 recorded nothing; only the new button's key arrived.
            Assert.Equal(new[] { "CFG_EVLALIN" }, Picked);

            var New = (ITaskData)Run(ConfigUiHost.CreateDefaultTask(Picked[0]));
            // The default set has NUM1 at "20", the same default the out-of-range test finds kept.
            Assert.Equal("20", New.GetSettings()["NUM1"]["Value"]);
            Assert.Equal("CFG_EVLALIN", New.GetSettings().GetConfigInfo.Key);
            // an unknown configuration gives no host
            Assert.Equal(TaskResult.Error, Run(ConfigUiHost.CreateDefaultTask("CFG_NONE")).TaskStatus());
        }

        [Fact]
        public void SaveAsWritesThePickedNameAndAnEmptyNameTakesTheDefault()
        {
            Load();
            // A blank name " " leaves the save picker on the culture's default file name.
            new SaveSettingsToFilePopup(" ", null, null);
            Assert.Equal(CultureMng.Get().Factory().GetCulture().GetUserName("com.ralsanix.evlalin.shell.gui.DefaultFileName"), FileSavePickerView._Singleton.FileName);
            // The last argument is a count of 1, so index 0 gives a FileIO and index 1 gives null.
            FileSavePickerView.Create("unit 7", Settings.GetExtension(), 1);
            FileIO File = FileSavePickerView.GetFileIO(0);
            Assert.EndsWith("unit 7.settings", File.FilePath);
            Assert.Null(FileSavePickerView.GetFileIO(1));
            // An empty stream saves as an empty file.
            string Empty = Path.Combine(Root, "empty.settings");
            // SaveSync of a zero-length stream still reports NoError and leaves a 0-byte file.
            Assert.Equal(FileIoErrorEnum.NoError, new FileIO(Empty).SaveSync(new MemoryStream()));
            Assert.Equal(0, new FileInfo(Empty).Length);
        }

        [Fact]
        public void ClosingATabWaitsInTheTabForTheAnswer()
        {
            // Shown records each create action that the popup reports, in order.
            var Shown = new List<MsgCreateAction>();
            MsgUserAction Answer = MessagePopup.Show("Are you sure you want to close this tab?", "Yes", "No", (Popup, Action) =>
            {
                Shown.Add(Action);
                if (Action == MsgCreateAction.Show)
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() => ((System.Windows.Input.ICommand)Popup.CLeftButton).Execute(null)));
            });
            Assert.Equal(MsgUserAction.LeftButton, Answer);
            // The popup is reported shown and then removed once it is answered.
            Assert.Equal("Show,Remove", string.Join(",", Shown));
        }

        [Fact]
        public void ImportLoadsTheFileIntoTheOpenTab()
        {
            ConfigUiHost Tab = HostWith("5");
            var Read = Run(new ReadSettingsTask(new FileIO(WriteSettingsFile(HostWith("77"), "import"))));
            Tab.Update(Read.GetSettings());
            // The tab started at 5 and takes 77 from the file; the value compares as a decimal.
            Assert.Equal(77m, Item<SettingNumber>(Tab, "NUM1").Value);
        }

        [Fact]
        public void ConvertTakesTheTabSetIntoTheOtherConfiguration()
        {
            var Write = Run(ConfigUiHost.CreateWriteTask(HostWith("42")));
            // The write task is the source, so the GSC400 task starts from the EVLALIN set.
            var Converted = (ITaskData)Run(ConfigUiHost.CreateTask("CFG_GSC400"), Write);
            Assert.Equal("CFG_GSC400", Converted.GetSettings().GetConfigInfo.Key);
            // The EVLALIN value of NUM1 arrives under the key NUM2 in CFG_GSC400.
            Assert.Equal("42", Converted.GetSettings()["NUM2"]["Value"]);
        }

        [Fact]
        public void EditImageAddsReordersRemovesAndRevertsParts()
        {
            string Image = WriteSettingsFile(HostWith("1"), "image");
            string A = WriteSettingsFile(HostWith("2"), "partA");
            string B = WriteSettingsFile(HostWith("3"), "partB");
            string Text = Path.Combine(Root, "text.settings");
            File.WriteAllText(Text, "not a package");

            // The edit starts with the image file's own main part, so that part is
            // SettingsParts[0].
            var Edit = new PackageEdit(new SettingsPackageIo(Image));
            Assert.True(Edit.ConfigurationSupported(Image));
            // Adding a file that is not a package returns 1, as does adding a path that does not
            // exist.
            Assert.Equal(1, Edit.Add(Text));
            Assert.Equal(1, Edit.Add(Path.Combine(Root, "partA.txt")));
            Assert.Equal(0, Edit.Add(A));
            Assert.Equal(0, Edit.Add(B));
            // Both packages first add with 0, and adding B again returns 2.
            Assert.Equal(2, Edit.Add(B));
            // After the image's part and A, index 2 is B.
            SettingsPart PartB = Edit.SettingsParts[2];
            Edit.UpOne(PartB);
            // UpOne moved B ahead of A, so the parts after the first read B, A.
            Assert.Equal(new[] { A, B }.Reverse(), Edit.SettingsParts.Skip(1).Select(p => p.PackageUrl));
            Edit.Remove(PartB);
            Assert.True(Edit.IsChanged());
            // Revert undoes the removal and both adds, leaving only the image's part and no
            // pending change.
            Edit.Revert();
            Assert.Single(Edit.SettingsParts);
            Assert.False(Edit.IsChanged());
            // A missing firmware file returns 1.
            Assert.Equal(1, Edit.AddFirmwarePart(Path.Combine(Root, "none.dfu")));

            // applied, a settings file's edit is written beside it as an image file
            Assert.Equal(0, Edit.Add(B));
            // Commit writes the edit beside the settings file as image.image.
            Edit.Commit();
            var Written = new SettingsPackageIo(Path.Combine(Root, "image.image"));
            Assert.Equal(2, Written.GetAllSettingsPartsInPackOc().Count);
            // The second part is B, which was written with NUM1 at "3".
            Assert.Equal("3", Written.GetAllSettingsOc()[1]["NUM1"]["Value"]);
        }

        [Fact]
        public void OptionsAreStoredInTheCommonAppSettings()
        {
            Load();
            OptionsMenu Options = OptionsMenu.Create();
            try
            {
                // Each setter writes through at once; the stored values are the strings "False"
                // and "True".
                Options.ResetAfterStore = false;
                Options.CloseProgressOnSuccessRead = true;
                Assert.Equal("False", Configurator.GetCommonAppSettingKeyValue("OptionsMenu_ResetAfterStore"));
                Assert.Equal("True", Configurator.GetCommonAppSettingKeyValue("OptionsMenu_CloseProgressOnSuccessRead"));
                Assert.False(Options.ResetAfterStore);
                // The unit choice is stored under its option key, and the language under
                // CultureSelection.
                Options.SelectedUnitType = "OptMenu_Units_Imperial";
                Assert.Equal("OptMenu_Units_Imperial", Configurator.GetCommonAppSettingKeyValue("OptionsMenu_UnitSelection"));
                Assert.Contains("en-US", Options.Languages);
                Options.SelectedLanguage = "fr-FR";
                Assert.Equal("fr-FR", Configurator.GetCommonAppSettingKeyValue("CultureSelection"));
            }
            finally
            {
                // These restore the options the other tests expect, since OptionsMenu.Create hands
                // out one shared instance.
                Options.ResetAfterStore = true;
                Options.CloseProgressOnSuccessRead = false;
                Options.SelectedUnitType = "OptMenu_Units_LetConfigDecide";
                Options.SelectedLanguage = "en-US";
            }
        }

        [Fact]
        public void AdvancedKeyChordTogglesThePermissionThatTheSavedSetCarries()
        {
            ConfigUiHost Host = HostWith("42");
            // The toggle turns the permission on with its first call and off with its second. The
            // set taken from the host carries the current state in its info.
            Host.PermissionCodeToogle((int)PermissionCodes.AdvancedMode);
            Assert.True(Host.AdvancedModeActive);
            Assert.True(Host.GetSettings().GetInfo.AdvancedMode);
            Host.PermissionCodeToogle((int)PermissionCodes.AdvancedMode);
            Assert.False(Host.GetSettings().GetInfo.AdvancedMode);
        }
    }
}
