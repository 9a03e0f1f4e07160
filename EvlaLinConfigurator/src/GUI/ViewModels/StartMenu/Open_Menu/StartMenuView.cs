using System.Collections.Generic;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.Setting;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.GUI.ViewModels.Common;
using EvlaLinConfigurator.GUI.ViewModels.FileManagement;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.GUI.ViewModels.StartMenu.Open_Menu
{
    /// <summary>
    /// One entry of the start menu's list: its name and what the content area shows for it.
    /// </summary>
    public class StartMenuEntry
    {
        public string Name { get; set; }
        public object Content { get; set; }
    }

    /// <summary>
    /// Start menu content that is a single button: its text and its command.
    /// </summary>
    public class StartMenuAction
    {
        public string Text { get; set; }
        public Command Cmd { get; set; }
    }

    /// <summary>
    /// The start menu (StartMenu.xaml's "StartMenuLayout", the first tab of the work area): the
    /// program's own jobs that need no controller in the list, the selected one's content beside it.
    /// </summary>
    public class StartMenuView : ViewBase, GuiMng.IGuiTab
    {
        private static StartMenuView _Singleton;
        private readonly List<StartMenuEntry> _Items = new List<StartMenuEntry>();
        private StartMenuEntry _SelectedItem;

        public static StartMenuView Create()
        {
            if (_Singleton == null)
            {
                _Singleton = new StartMenuView();
            }
            return _Singleton;
        }

        private StartMenuView()
        {
            _Items.Add(new StartMenuEntry { Name = "Open", Content = new StartMenuAction { Text = "Open a settings file...", Cmd = new Command(CmdOpen, true) } });
            // every configuration of the loaded packages; its "new" button opens its default set
            _Items.Add(new StartMenuEntry { Name = "New", Content = new NewConfigPicker(NewConfigCallback, new DeviceCollectionFilter()) });
            _Items.Add(new StartMenuEntry { Name = "Edit image file", Content = new StartMenuAction { Text = "Edit an image file...", Cmd = new Command(() => new EditImageFileView(null).Open(), true) } });
            _Items.Add(new StartMenuEntry { Name = "Options", Content = OptionsMenu.Create() });
            _Items.Add(new StartMenuEntry { Name = "About", Content = new AboutMenu() });
            _Items.Add(new StartMenuEntry { Name = "Report a problem", Content = new StartMenuAction { Text = "Send a report...", Cmd = new Command(() => new ErrorReporting().ShowReport(), true) } });
            _SelectedItem = _Items[0];
        }

        public List<StartMenuEntry> Items
        {
            get { return _Items; }
        }

        public StartMenuEntry SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                _SelectedItem = value;
                NotifyPropertyChanged("SelectedItem");
                NotifyPropertyChanged("Content");
            }
        }

        public object Content
        {
            get { return _SelectedItem == null ? null : _SelectedItem.Content; }
        }

        public string GetTabName()
        {
            return "Start";
        }

        private void CmdOpen()
        {
            ZenteVel.Culture.ICultureSource UserText = CultureMng.Get().Factory().GetCulture();
            OpenFileDialog Dialog = new OpenFileDialog(Settings.GetExtension(),
                UserText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterSettingsName") + "|*." + Settings.GetExtension()
                + "|" + UserText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterAllName") + "|*.*");
            string FilePath = Dialog.Open();
            if (FilePath != null)
            {
                ConfiguratorTasks.OpenAndDisplay(FilePath);
            }
        }

        /// <summary>
        /// Selecting a configuration only marks it; its "new" button opens it.
        /// </summary>
        private void NewConfigCallback(string ConfigKey, bool Immediate)
        {
            if (Immediate)
            {
                ConfiguratorTasks.NewSettingsAndView(ConfigKey);
            }
        }
    }
}
