// Stand-in for the single-instance helper WindowsRecipes.TaskbarSingleInstance: the interface that runs the arguments handler on the program's own thread.
using System;

namespace WindowsRecipes.TaskbarSingleInstance
{
    /// <summary>
    /// Runs the arguments handler for arguments that arrive from a further instance. The
    /// arguments arrive on a background thread; an invoker moves the call to the thread that
    /// the program needs.
    /// </summary>
    public interface IArgumentsHandlerInvoker
    {
        void Invoke(Action<string[]> handler, string[] args);
    }
}
