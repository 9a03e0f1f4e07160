/*
 * Holds status shared between a running firmware task and its caller. The task records its
 * progress and whether cancelling is allowed, and the caller sets Cancel. Each progress update
 * posts the callback to the given synchronization context.
 */
using System.Threading;

namespace ZalnoRix.Device.Dfu
{
    public class TaskStatusAndControl
    {
        private readonly SynchronizationContext _SyncContext;
        private readonly System.Action _ProgressUpdateCallback;

        private int _Progress;
        private bool _CancellationRequested;
        private bool _CanCancel = true;

        public TaskStatusAndControl(System.Action ProgressUpdateCallback, SynchronizationContext Context)
        {
            _SyncContext = Context;
            _ProgressUpdateCallback = ProgressUpdateCallback;
        }

        public int Progress => _Progress;

        public bool Cancel
        {
            get { return _CancellationRequested; }
            set { _CancellationRequested = value; }
        }

        public bool CanCancel => _CanCancel;

        public void UpdateProgress(int Progress)
        {
            _Progress = Progress;

            // Send the progress update and return immediately. no need to wait for this.
            _SyncContext.Post(o => _ProgressUpdateCallback(), null);
        }

        public void UpdateCanCancel(bool CanCancel)
        {
            _CanCancel = CanCancel;
        }
    }
}
