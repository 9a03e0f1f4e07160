using System;

namespace ZenteVel.Tasks
{
    /// <summary>
    /// Provides EventArgs for the Update event.  This is what should be returned whenever there is a change to the status of the task.
    /// </summary>
    public class TaskUpdateEventArgs : EventArgs
    {
        private TaskUpdateType _Reason;

        /// <summary>
        /// Constructor of the EventArgs for the Update event.
        /// </summary>
        /// <param name="Reason"></param>
        public TaskUpdateEventArgs(TaskUpdateType Reason) : base()
        {
            this._Reason = Reason;
        }
        /// <summary>
        /// Reports the _Reason for the Update event.  
        /// </summary>
        public TaskUpdateType Reason { get { return this._Reason; } }
    }

    /// <summary>
    /// Provides EventArgs for the UpdateGUI event.  
    /// This is to be returned when the GUI needs to be updated (e.g. prompting for input, informing the user to take action, etc.)
    /// </summary>
    public class TaskHmiUpdateEventArgs : EventArgs
    {
        /// <summary>
        /// The values are fixed at construction and exposed through read-only properties.
        /// </summary>
        public TaskHmiUpdateEventArgs(TaskHmiGuiType HmiType, 
            ZenteVel.GUI.TaskProgress.IProgressUserPromptGui Hmi, TaskHmiMode Mode) : base()
        {
            this.HmiType = HmiType;
            this.Hmi = Hmi;
            this.Mode = Mode;
        }

        /// <summary>
        /// Specifies what type of control was specified (a standard control provided by this library, or a custom specified to the EventHandler)
        /// </summary>
        public TaskHmiGuiType HmiType { get; }

        /// <summary>
        /// The control to be displayed on the GUI.
        /// </summary>
        public ZenteVel.GUI.TaskProgress.IProgressUserPromptGui Hmi { get; }

        /// <summary>
        /// Reports how the GUI control is to be displayed, taken from the TaskHmiMode enum.
        /// </summary>
        public TaskHmiMode Mode { get; }
    }
}
