/*
 * Runs the application's entry point inside a single-instance manager. Main sets up file access,
 * units, the log folder and the logger, then shows the splash screen. It either returns at once
 * for a second-instance command or builds the WPF App with an initial view taken from the command
 * line or the main window. Arguments from later launches come to ProcessCommandLineArgs through
 * the manager. Exceptions that escape Main are logged and shown once in a crash report, and GuiMng
 * is cleaned up on every exit path.
 */
namespace EvlaLinConfigurator.Main
{
    using System;
    using System.Windows;
    using System.Security.Principal;

    using GUI.Manager;
    using Library;
    using WindowsRecipes.TaskbarSingleInstance;
    using WindowsRecipes.TaskbarSingleInstance.Wpf;
    using Main.AppEntry;
    using Main.AppEntry.CmdArgs;
    using Main.Entity;

    using ZenteVel.FileAccess;
    using ZenteVel.Logging;
    using ZenteVel.Notification;
    using ZenteVel;

    internal class Startup
    {
        /// <summary>
        /// Is true when unhandled exception occurred.
        /// The flag prevent that the method is re-entered.
        /// </summary>
        private static bool _AppUnExcHandled;

        /// <summary>
        /// Does when the grant unhandled exception occurred.
        /// </summary>
        /// <param name="Exc">
        /// The Exc. 
        /// </param>
        public static void ShowCrashReport(Exception Exc)
        {
            if (!_AppUnExcHandled)
            {
                _AppUnExcHandled = true;

                ErrorReporting ERP = new ErrorReporting();
                ERP.ShowCrash(Exc);
            }
        }

        [STAThread]
        private static void Main(string[] args)
        {
            // The manager is disposed only after the try/finally below, including after App.Run
            // returns.
            using (SingleInstanceManager.Initialize(GetSingleInstanceManagerSetup()))
            {
                try
                {
                    // FileSystemAccess is initialised first because CreateLogFolder resolves its
                    // path through FileSystemAccess.FileAccessor; the folder exists before the
                    // logger is set.
                    FileSystemAccess.Init(AppPaths.GetInterface());
                    ZenteVel.Units.UnitConverter.Init(new UnitSource());
                    Configurator.CreateLogFolder();
                    Log.SetLogger(new Library.Logger());

                    SplashScreen SplashScreen = new SplashScreen("Splash.png");
                    // The splash closes itself automatically and stays topmost while shown.
                    SplashScreen.Show(true, true);

                    Log.Logger.LogEvent(
                        ZenteVel.Logging.LogEventType.Debug | ZenteVel.Logging.LogEventType.Start, 
                        0, 
                        "===== Startup>Main: App starting up. =====");

                    Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Debug, 0, "Args: {0}", string.Join(" ", args));

                    if (CmdLineArgsHandler.IsSecondInstanceCommand(args))
                    {
                        // Returning here skips the App entirely; the finally block still runs
                        // Cleanup and logs the exit.
                        return;
                    }

                    App App = new App();
                    // The application ends when its last window closes, and also when
                    // CmdProgramSetOrImage calls Shutdown.
                    App.ShutdownMode = ShutdownMode.OnLastWindowClose;
                    App.InitializeComponent();

                    GuiMng GuiMng = GuiMng.Create();

                    IGuiView InitialView;

                    // When the arguments do not yield a view, the main window is created, restored
                    // from stored settings and attached, and GuiMng.Get itself becomes the initial
                    // view.
                    if (!CmdLineArgsHandler.Regular(args, out InitialView))
                    {
                        MainWindow MainWindow = new MainWindow();
                        Configurator.ConfigureMainWindow(MainWindow);
                        GuiMng.AttachWindow(MainWindow);
                        MainWindow.Show();

                        InitialView = GuiMng.Get;
                    }

                    GuiMng.AttachView(InitialView);

                    // The Startup handler is attached before Run, so UiContext is initialised and
                    // devices are searched once the application starts.
                    App.Startup += App_Startup;
                    App.Run();
                }
                catch (Exception ex)
                {
                    Log.Logger.LogEvent(
                        ZenteVel.Logging.LogEventType.Critical, 
                        0, 
                        "Startup>Main: Unhandled exception: {0}, InnerException: {1}.", 
                        ex, 
                        ex.InnerException);

                    // ShowCrashReport shows a report only for the first exception; later calls do
                    // nothing.
                    ShowCrashReport(ex);
                }
                finally
                {
                    GuiMng.Cleanup();

                    Log.Logger.LogEvent(
                        ZenteVel.Logging.LogEventType.Debug | ZenteVel.Logging.LogEventType.Stop, 
                        0, 
                        "===== Startup>Main: Exited. =====");
                }
            }
        }

        private static void App_Startup(object sender, StartupEventArgs e)
        {
            UiContext.Initialize();
            DeviceEntity.FindDevices();
        }

        private static SingleInstanceManagerSetup GetSingleInstanceManagerSetup()
        {
            // Arguments from another launch are handed to ProcessCommandLineArgs through the
            // application dispatcher, and delivery failures go to SingleInstanceError.
            return new SingleInstanceManagerSetup("EvlaLinConfigurator")
            {
                ArgumentsHandler = args => ProcessCommandLineArgs(args),
                DelivaryFailureNotification = ex => SingleInstanceError(ex),
                ArgumentsHandlerInvoker = new ApplicationDispatcherInvoker(),
                ExitCode = 20
            };
        }

        /// <summary>
        /// Handles the command line arguments passed on by a further instance.
        /// </summary>
        internal static void ProcessCommandLineArgs(string[] args)
        {
            Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Debug, 0, "Startup>ProcessCommandLineArgs: Entered.");
            Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Debug, 0, "Args: {0}", string.Join(" ", args));

            // The first forwarded argument is dropped: {"exe", "-x", "file"} becomes {"-x",
            // "file"}.
            string[] ArgsNew = new string[args.Length - 1];
            Array.Copy(args, 1, ArgsNew, 0, ArgsNew.Length);

            IGuiView InitialView;
            // Arguments that yield a view attach it to the running GUI; all others go to
            // SecondInstanceOnly.
            if (CmdLineArgsHandler.Regular(ArgsNew, out InitialView))
            {
                Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Debug, 0, "Startup>ProcessCommandLineArgs: Handled so attach view.");
                GuiMng.Get.AttachView(InitialView);
            }
            else
            {
                Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Debug, 0, "Startup>ProcessCommandLineArgs: Not handled.");
                CmdLineArgsHandler.SecondInstanceOnly(ArgsNew);
            }

            Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Debug, 0, "Startup>ProcessCommandLineArgs: Exited.");
        }

        internal static void SingleInstanceError(Exception ex)
        {
            // A failed delivery is only logged; the running instance carries on unchanged.
            Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Error, 0, "Startup>SingleInstanceError: {0}.", ex.Message);
        }
    }
}
