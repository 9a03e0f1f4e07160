// Stand-in for the single-instance helper WindowsRecipes.TaskbarSingleInstance: the invoker that hands arguments to the application's dispatcher.
using System;
using System.Windows.Threading;

namespace WindowsRecipes.TaskbarSingleInstance.Wpf
{
    /// <summary>
    /// Queues the arguments handler on the dispatcher of the thread that created the invoker,
    /// the thread that then runs the WPF application; calls queued before the application runs
    /// are carried out once its dispatcher turns.
    /// </summary>
    public class ApplicationDispatcherInvoker : IArgumentsHandlerInvoker
    {
        private readonly Dispatcher _Dispatcher;

        public ApplicationDispatcherInvoker()
        {
            _Dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void Invoke(Action<string[]> handler, string[] args)
        {
            // the array is the handler's one argument, not the list of its arguments
            _Dispatcher.BeginInvoke(handler, new object[] { args });
        }
    }
}
