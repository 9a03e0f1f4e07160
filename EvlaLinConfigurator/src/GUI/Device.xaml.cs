using System.Windows;

namespace EvlaLinConfigurator.GUI
{
    /// <summary>
    /// Interaction logic for Device.xaml
    /// </summary>
    public partial class Device : ResourceDictionary
    {
        /// <summary>
        /// Holds no code-behind logic; its content is defined in XAML.
        /// </summary>
        public Device()
        {
        }
    }
}
