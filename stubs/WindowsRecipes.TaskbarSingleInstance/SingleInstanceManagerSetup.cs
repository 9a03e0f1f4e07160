// Stand-in for the single-instance helper WindowsRecipes.TaskbarSingleInstance: the setup that Startup fills in.
using System;

namespace WindowsRecipes.TaskbarSingleInstance
{
    /// <summary>
    /// What the manager needs: the name that all instances of the program share, what to do
    /// with a further instance's arguments, and the exit code of that further instance.
    /// </summary>
    public class SingleInstanceManagerSetup
    {
        public SingleInstanceManagerSetup(string applicationId)
        {
            if (string.IsNullOrEmpty(applicationId))
            {
                throw new ArgumentNullException("applicationId");
            }

            ApplicationId = applicationId;
        }

        public string ApplicationId { get; private set; }

        /// <summary>
        /// Called in the first instance with a further instance's command line, its program path
        /// first (as Environment.GetCommandLineArgs gives it).
        /// </summary>
        public Action<string[]> ArgumentsHandler { get; set; }

        /// <summary>
        /// Runs ArgumentsHandler; without one the handler is called on the pipe's thread.
        /// </summary>
        public IArgumentsHandlerInvoker ArgumentsHandlerInvoker { get; set; }

        /// <summary>
        /// Told when arguments could not be handed over or handled.
        /// </summary>
        public Action<Exception> DelivaryFailureNotification { get; set; }

        /// <summary>
        /// The code a further instance exits with once it has handed its arguments on.
        /// </summary>
        public int ExitCode { get; set; }
    }
}
