using System.Windows;

namespace EvlaLinConfigurator
{
    /// <summary>
    /// The WPF application; Main.Startup creates and runs it.
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // A crash on the GUI thread is reported while the program is still there. The exception
            // then ends Run, and Startup's own handler does not report it a second time.
            DispatcherUnhandledException += (sender, e) => Main.Startup.ShowCrashReport(e.Exception);
        }
    }
}
