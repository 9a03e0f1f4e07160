using System.Windows;
using System.Windows.Controls;

namespace EvlaLinConfigurator.GUI
{
    /// <summary>
    /// Interaction logic for StartMenu.xaml
    /// </summary>
    public partial class StartMenu : ResourceDictionary
    {
        /// <summary>
        /// Holds no code-behind logic; its content is defined in XAML.
        /// </summary>
        public StartMenu()
        {
        }
    }
}
