namespace EvlaLinConfigurator.GUI.Manager
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Main;
    using Main.AppEntry;
    using Main.Entity;
    using ViewModels.StartMenu.Open_Menu;
    using ViewModels.TaskNotification;

    using ZenteVel.GUI;
    using ZenteVel.Logging;
    using ZenteVel.Notification;

    /// <summary>
    /// The program's GUI: the device list, the work-area tabs and the popup of the main window.
    /// Created once at start; the main window is attached to it unless the command line brings
    /// its own view (the programming session), in which case popups get a window of their own.
    /// </summary>
    public class GuiMng : ZenteVel.GUI.ViewBase, IGuiView
    {
        /// <summary>
        /// A view model shown as a tab of the work area.
        /// </summary>
        public interface IGuiTab
        {
            string GetTabName();
        }

        private static GuiMng _Singleton;

        private readonly Dispatcher _Dispatcher;
        private readonly DeviceCollection _DeviceViews;
        private readonly List<IGuiView> _Views = new List<IGuiView>();
        private MainWindow _MainWindow;
        private TabControl _WorkArea;
        private object _Popup;
        private Window _PopupWindow;
        private object _StatusMsg;
        private bool _MsgClosable;

        private GuiMng()
        {
            _Dispatcher = Dispatcher.CurrentDispatcher;
            // The device list starts empty; DeviceEntity adds its views once the search runs.
            _DeviceViews = new DeviceCollection(DeviceEntity.DeviceList);
        }

        /// <summary>
        /// Sets up what every view needs before the first window: the settings folders, the
        /// packages, the operation popups and the device buffers.
        /// </summary>
        public static GuiMng Create()
        {
            Configurator.CreateCommonAppDataFolders();
            AppPackages.Load();

            _Singleton = new GuiMng();

            TasksNotification.Init();
            DeviceBuffer.Init();

            return _Singleton;
        }

        public static GuiMng Get
        {
            get { return _Singleton; }
        }

        /// <summary>
        /// Ends the device connections; runs on every exit of the program, also before Create.
        /// </summary>
        public static void Cleanup()
        {
            DeviceEntity.TerminateDevices();

            if (_Singleton != null)
            {
                _Singleton._DeviceViews.Dispose();
                _Singleton = null;
            }
        }

        public DeviceCollection DeviceViews
        {
            get { return _DeviceViews; }
        }

        /// <summary>
        /// Set once closing was asked for (by the program or an attached view); until then the
        /// main window refuses to close while an operation is still running.
        /// </summary>
        public bool IsRequestClose { get; set; }

        /// <summary>
        /// Key presses in the main window (the hidden key chords of KeyCombo).
        /// </summary>
        public event KeyEventHandler KeyDown;

        public event EventHandler Activated;

        public event EventHandler Closed;

        public event EventHandler RequestClose;

        /// <summary>
        /// A message shown in the main window's status line.
        /// </summary>
        public object StatusMsg
        {
            get { return _StatusMsg; }
            set
            {
                _StatusMsg = value;
                NotifyPropertyChanged("StatusMsg");
            }
        }

        /// <summary>
        /// Whether the user may dismiss the status message.
        /// </summary>
        public bool MsgClosable
        {
            get { return _MsgClosable; }
            set
            {
                _MsgClosable = value;
                NotifyPropertyChanged("MsgClosable");
            }
        }

        public TabItem SelectedTabItem
        {
            get { return _WorkArea == null ? null : _WorkArea.SelectedItem as TabItem; }
        }

        public static Window GetMainWindow()
        {
            return _Singleton == null ? null : _Singleton._MainWindow;
        }

        /// <summary>
        /// Joins the main window: the device menu fills its device Border, the work-area tab
        /// control of the GUI_Main resources becomes its work area, and its close is guarded.
        /// </summary>
        public void AttachWindow(MainWindow MainWindow)
        {
            _MainWindow = MainWindow;
            _MainWindow.DataContext = this;

            _WorkArea = (TabControl)Application.Current.FindResource("WorkAreaTabControl");
            _MainWindow.WorkArea.Content = _WorkArea;

            DeviceMenu.Create(_MainWindow.DevicesMenu);
            // the start menu: open, new, edit an image file, options, about, report
            CreateTabView(StartMenuView.Create(), true);

            _MainWindow.PreviewKeyDown += (s, e) => KeyDown?.Invoke(s, e);
            _MainWindow.Activated += (s, e) => Activated?.Invoke(this, e);
            _MainWindow.Closed += (s, e) => Closed?.Invoke(this, e);
            _MainWindow.Closing += MainWindow_Closing;

            KeyCombo.Init();
        }

        /// <summary>
        /// Joins the view the program runs for: when it asks to close, the program ends.
        /// </summary>
        public void AttachView(IGuiView View)
        {
            if (View == null || _Views.Contains(View))
            {
                return;
            }

            _Views.Add(View);
            View.RequestClose += View_RequestClose;
        }

        /// <summary>
        /// Shows a popup (the operations' progress) over the main window, or in a window of its
        /// own when no main window is shown.
        /// </summary>
        public void AddPopup(object PopupVm)
        {
            OnUi(() =>
            {
                _Popup = PopupVm;
                if (_MainWindow != null)
                {
                    _MainWindow.PopupHost.Content = PopupVm;
                    _MainWindow.PopupLayer.Visibility = Visibility.Visible;
                }
                else
                {
                    _PopupWindow = new Window
                    {
                        Title = "EvlaLin Configurator",
                        Content = PopupVm,
                        SizeToContent = SizeToContent.WidthAndHeight,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen
                    };
                    _PopupWindow.Show();
                }
            });
        }

        public void RemovePopup()
        {
            OnUi(() =>
            {
                _Popup = null;
                if (_MainWindow != null)
                {
                    _MainWindow.PopupLayer.Visibility = Visibility.Collapsed;
                    _MainWindow.PopupHost.Content = null;
                }

                if (_PopupWindow != null)
                {
                    _PopupWindow.Close();
                    _PopupWindow = null;
                }
            });
        }

        public static void CreateTabView(IGuiTab Tab, bool Select)
        {
            _Singleton.OnUi(() =>
            {
                TabItem Item = new TabItem { Header = Tab.GetTabName(), DataContext = Tab, Content = Tab };
                _Singleton._WorkArea.Items.Add(Item);
                if (Select)
                {
                    _Singleton._WorkArea.SelectedItem = Item;
                }
            });
        }

        /// <summary>
        /// Brings the tab of the view to the front, adding it first when it is not shown yet.
        /// </summary>
        public static void SelectSettingsView(IGuiTab Tab)
        {
            _Singleton.OnUi(() =>
            {
                TabItem Item = _Singleton.FindTab(Tab);
                if (Item == null)
                {
                    CreateTabView(Tab, true);
                }
                else
                {
                    _Singleton._WorkArea.SelectedItem = Item;
                }
            });
        }

        public static void SetTabName(IGuiTab Tab, string Name)
        {
            _Singleton.OnUi(() =>
            {
                TabItem Item = _Singleton.FindTab(Tab);
                if (Item != null)
                {
                    Item.Header = Name;
                }
            });
        }

        public static void RemoveTabFromList(IGuiTab Tab)
        {
            _Singleton.OnUi(() =>
            {
                TabItem Item = _Singleton.FindTab(Tab);
                if (Item != null)
                {
                    _Singleton._WorkArea.Items.Remove(Item);
                }
            });
        }

        /// <summary>
        /// Shows the help tab (the shared "HelpTab" resource whose browser GUI_Main points at the
        /// help page).
        /// </summary>
        public static void GotoHelpTab()
        {
            TabItem HelpTab = (TabItem)Application.Current.FindResource("HelpTab");
            TabControl WorkArea = _Singleton._WorkArea;
            if (!WorkArea.Items.Contains(HelpTab))
            {
                WorkArea.Items.Add(HelpTab);
            }

            WorkArea.SelectedItem = HelpTab;
        }

        /// <summary>
        /// A further start of the program without a command of its own brings the window forward.
        /// </summary>
        internal void Activate()
        {
            if (_MainWindow == null)
            {
                return;
            }

            if (_MainWindow.WindowState == WindowState.Minimized)
            {
                _MainWindow.WindowState = WindowState.Normal;
            }

            _MainWindow.Activate();
        }

        /// <summary>
        /// Asks the program to close, as a view would.
        /// </summary>
        internal void Close()
        {
            RequestClose?.Invoke(this, EventArgs.Empty);
        }

        private void View_RequestClose(object sender, EventArgs e)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "GuiMng>View_RequestClose: Closing.");
            IsRequestClose = true;
            Application.Current.Shutdown();
        }

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // A controller being written is not left half done by closing the window.
            TasksNotification Running = _Popup as TasksNotification;
            if (!IsRequestClose && Running != null && !Running.AllTaskGrpsFinished)
            {
                e.Cancel = true;
                return;
            }

            Configurator.StoreMainWindowState(_MainWindow);
        }

        private TabItem FindTab(IGuiTab Tab)
        {
            foreach (object Item in _WorkArea.Items)
            {
                TabItem TabItem = Item as TabItem;
                if (TabItem != null && TabItem.DataContext == Tab)
                {
                    return TabItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Tasks call in from their own threads; the windows are changed on the GUI thread.
        /// </summary>
        private void OnUi(Action Work)
        {
            if (_Dispatcher.CheckAccess())
            {
                Work();
            }
            else
            {
                _Dispatcher.Invoke(Work);
            }
        }
    }
}
