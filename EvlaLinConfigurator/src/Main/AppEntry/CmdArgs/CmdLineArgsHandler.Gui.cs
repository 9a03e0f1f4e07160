namespace EvlaLinConfigurator.Main.AppEntry.CmdArgs
{
    using System;
    using System.Windows.Threading;

    using GUI.Manager;

    using ZenteVel.Logging;
    using ZenteVel.Notification;

    /// <summary>
    /// The command line's work in the GUI: opening, programming, closing, bringing forward.
    /// </summary>
    public static partial class CmdLineArgsHandler
    {
        /// <summary>
        /// Carries out the commands of a start (or of a further start, handed over). True when the
        /// arguments bring their own view in place of the main window: the programming session,
        /// which shows only its progress and ends the program.
        /// </summary>
        public static bool Regular(string[] args, out IGuiView InitialView)
        {
            InitialView = null;
            string FilePath;

            switch (Parse(args, out FilePath))
            {
                case Command.OpenFile:
                    // Opened once the GUI runs, into a tab of the main window.
                    Later(() => ConfiguratorTasks.OpenAndDisplay(FilePath));
                    return false;

                case Command.Program:
                    InitialView = GuiMng.Get;
                    Later(() => CmdProgramSetOrImage.Start(FilePath));
                    return true;

                case Command.Invalid:
                    Log.Logger.LogEvent(LogEventType.Warning, 0, "CmdLineArgsHandler>Regular: Invalid arguments: {0}.", string.Join(" ", args));
                    return false;

                default:
                    return false;
            }
        }

        /// <summary>
        /// What a further start asks of the running instance beyond Regular: "/close" closes it,
        /// anything else brings its window forward.
        /// </summary>
        public static void SecondInstanceOnly(string[] args)
        {
            string FilePath;
            if (Parse(args, out FilePath) == Command.Close)
            {
                GuiMng.Get.Close();
            }
            else
            {
                GuiMng.Get.Activate();
            }
        }

        /// <summary>
        /// Runs the work on the GUI thread once its dispatcher turns (after App.Run has started).
        /// </summary>
        private static void Later(Action Work)
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(Work);
        }
    }
}
