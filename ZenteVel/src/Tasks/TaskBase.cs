using System.Threading;
using ZenteVel.GUI.TaskProgress;

namespace ZenteVel.Tasks
{
    /// <summary>
    /// Provides handling for the Update events as well as the Execute and Done functions.
    /// </summary>
    public class TaskBase : ITask
    {
        protected CancellationToken _Cancel;
        /// <summary>
        /// _Error stays at -1 unless a subclass sets it.
        /// </summary>
        protected int      _Error              = TaskError.NO_ERROR;
        protected TaskResult _Result           = TaskResult.NotStarted;

        #region public members

        public int GetError { get { return _Error; } }

        /// <summary>
        /// Kicks of the task.  This must do all the work.  Task run asynchronously.
        /// </summary>
        /// <param name="Source"></param>
        /// <param name="Token"></param>
        public virtual void Start(ITask Source, CancellationToken Token) { }

        /// <summary>
        /// Reports the current status of the task run.
        /// </summary>
        /// <returns></returns>
        public TaskResult TaskStatus()
        {
            return this._Result;
        }

        /// <summary>
        /// Reports whether the task is complete.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsComplete()
        {
            // Both the error and the finished results count as complete, so callers must check
            // TaskStatus to tell them apart.
            if (this._Result == TaskResult.Error || this._Result == TaskResult.Finished)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reports that the status of the task has updated.
        /// </summary>
        public event TaskUpdateEventHandler Update;
        /// <summary>
        /// Function that triggers the Updated EventHandler.
        /// </summary>
        protected void OnUpdate(TaskUpdateType Reason)
        {
            TaskUpdateEventArgs e = new TaskUpdateEventArgs(Reason);
            // Events are raised on the calling thread, so handlers run on whatever thread the task
            // uses.
            Update?.Invoke(this, e);
        }

        /// <summary>
        /// Requests that the GUI is updated.
        /// </summary>
        public event TaskHmiUpdateEventHandler UpdateHmi;
        /// <summary>
        /// Function that triggers the UpdateGUI EventHandler.
        /// </summary>
        protected void OnHmiUpdate(IProgressUserPromptGui Hmi, TaskHmiMode Mode)
        {
            // A caller-supplied prompt is always tagged as a custom GUI type.
            TaskHmiUpdateEventArgs e = new TaskHmiUpdateEventArgs(TaskHmiGuiType.Custom, Hmi, Mode);
            UpdateHmi?.Invoke(this, e);
        }
        /// <summary>
        /// Function that triggers the UpdateGUI EventHandler.
        /// </summary>
        protected void OnHmiUpdate(TaskHmiGuiType StandardHmiType, TaskHmiMode Mode)
        {
            // Standard GUI types carry no prompt object; the handler supplies the control.
            TaskHmiUpdateEventArgs e = new TaskHmiUpdateEventArgs(StandardHmiType, null, Mode);
            UpdateHmi?.Invoke(this, e);
        }
        /// <summary>
        /// Function that triggers the UpdateGUI EventHandler.
        /// </summary>
        protected void OnHmiUpdate(TaskHmiUpdateEventArgs Event)
        {
            // The incoming args are copied into a new instance before being raised, rather than
            // the same object being passed on.
            TaskHmiUpdateEventArgs e = new TaskHmiUpdateEventArgs(Event.HmiType, Event.Hmi, Event.Mode);
            UpdateHmi?.Invoke(this, e);
        }

        #endregion
    }
}
