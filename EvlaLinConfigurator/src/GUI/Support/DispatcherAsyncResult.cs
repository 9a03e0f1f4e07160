/*
 * Adapts a queued DispatcherOperation to the IAsyncResult pattern, reading the state, wait handle
 * and completion from that operation each time they are asked for.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace EvlaLinConfigurator.GUI.Support
{
    /// <summary>
    /// The IAsyncResult of DispatcherSynchronizingObject.BeginInvoke: its AsyncState is the
    /// queued DispatcherOperation, which EndInvoke waits for.
    /// </summary>
    class DispatcherAsyncResult : IAsyncResult
    {
        private DispatcherOperation _Operation;

        public DispatcherAsyncResult(DispatcherOperation Operation)
        {
            _Operation = Operation;
        }

        public object AsyncState
        {
            get { return _Operation; }
        }

        public WaitHandle AsyncWaitHandle
        {
            // The handle is borrowed from the operation's Task through its IAsyncResult
            // implementation.
            get { return ((IAsyncResult)_Operation.Task).AsyncWaitHandle; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            // An aborted operation also counts as complete, so a caller polling IsCompleted is not
            // kept waiting on work that will never run.
            get { return _Operation.Status == DispatcherOperationStatus.Completed || _Operation.Status == DispatcherOperationStatus.Aborted; }
        }
    }
}
