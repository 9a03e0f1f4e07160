/*
 * Adapts a WPF Dispatcher to ISynchronizeInvoke, so code that marshals calls through that
 * interface runs them on the dispatcher's thread. BeginInvoke queues the call and wraps the
 * DispatcherOperation it gets back. EndInvoke waits on that operation and returns its result.
 */
using System;
using System.Windows.Threading;
using System.ComponentModel;

namespace EvlaLinConfigurator.GUI.Support
{
    class DispatcherSynchronizingObject : ISynchronizeInvoke
    {
        private Dispatcher dispatcher;

        public DispatcherSynchronizingObject(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public bool InvokeRequired
        {
            // Always true, so callers always marshal, even from the dispatcher thread.
            get { return true; }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return new DispatcherAsyncResult(
                dispatcher.BeginInvoke(method, args));
        }

        public object EndInvoke(IAsyncResult result)
        {
            // An IAsyncResult of another type, or one whose AsyncState is not a
            // DispatcherOperation, gives null without waiting.
            DispatcherAsyncResult dispatcherResult =
                result as DispatcherAsyncResult;
            if (dispatcherResult != null)
            {
                DispatcherOperation operation =
                    dispatcherResult.AsyncState as DispatcherOperation;
                if (operation != null)
                {
                    // Blocks until the queued call finishes. The value returned is the
                    // result of the queued call.
                    operation.Wait();
                    return operation.Result;
                }
            }
            return null;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return dispatcher.Invoke(method, args);
        }
    }
}
