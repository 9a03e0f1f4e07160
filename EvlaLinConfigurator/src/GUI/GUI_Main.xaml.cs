/*
 * Code-behind for a resource dictionary that holds the main window templates, so each handler
 * finds its data through the sender's DataContext rather than through fields. A help button opens
 * its item's local help page in the help tab's browser. Repeat buttons step a numeric setting
 * through its quantities, and the mouse wheel over a list setting scrolls it sideways.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.UiCore;
using ZenteVel.ConfigSettings.Settings;

namespace EvlaLinConfigurator.GUI
{
    /// <summary>
    /// Interaction logic for GUI_Main.xaml
    /// </summary>
    public partial class GUI_Main : ResourceDictionary
    {
        public GUI_Main()
        {
            InitializeComponent();
        }

        private void Help_click(object sender, RoutedEventArgs e)
        {
            Button OriginalSource = (Button)sender;
            ConfigUiItem ContentDetails = (ConfigUiItem)OriginalSource.DataContext;
            // The browser is found by its name, browser, inside the TabItem resource called
            // HelpTab, looked up from the clicked button.
            WebBrowser CurrentBrowser = (WebBrowser)LogicalTreeHelper.FindLogicalNode(OriginalSource.TryFindResource("HelpTab") as TabItem, "browser");
            
            CurrentBrowser.Source = new System.Uri("file:///" + ZenteVel.FileAccess.FileSystemAccess.FileAccessor.GetFullPath(ZenteVel.FileAccess.ViewType.File, ContentDetails.LocalHelpUrl));
            GuiMng.GotoHelpTab();
        }

        private void QuantityStep_Click(object sender, RoutedEventArgs e)
        {
            RepeatButton rb = e.OriginalSource as RepeatButton;
            SettingNumberBase Item = rb.DataContext as SettingNumberBase;
            string ButtonTag = rb.Tag as string;

            // Only the tags Back and Next step the quantity; any other tag, or none, does nothing.
            switch (ButtonTag)
            {
                case "Back": Item.GotoPreviousQuantity(); break;
                case "Next": Item.GotoNextQuantity(); break;
                default: break;
            }
        }

        private void ListSetting_HScroll(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = sender as ScrollViewer;
            // A positive Delta scrolls left and zero or negative scrolls right; marking the event
            // handled keeps the wheel from also reaching outer controls.
            if (e.Delta > 0)
            {
                scrollViewer.LineLeft();
            }
            else
            {
                scrollViewer.LineRight();
            }

            e.Handled = true;
        }
    }
}
