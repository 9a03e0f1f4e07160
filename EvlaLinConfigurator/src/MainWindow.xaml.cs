using System.Windows;

namespace EvlaLinConfigurator
{
    /// <summary>
    /// The main window: the device menu on the left, the settings tabs beside it and the popup
    /// over both. GuiMng.AttachWindow joins it.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
