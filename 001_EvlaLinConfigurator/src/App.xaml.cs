using System.Windows;

namespace EvlaLinConfigurator
{
    /// <summary>
    /// The WPF application; Main.Startup creates and runs it.
    /// </summary>
    public partial class App : Application
    {
    }
}
