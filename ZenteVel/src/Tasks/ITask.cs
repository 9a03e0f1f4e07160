using System.Threading;

namespace ZenteVel.Tasks
{
    public interface ITask
    {
        /// <summary>
        /// Source is the task that ran before this one, so a task can pull output from it, for
        /// example through ITaskData.
        /// </summary>
        void Start(ITask Source, CancellationToken Token);

        /// <summary>
        /// Asks the task if it is complete or not.
        /// </summary>
        bool IsComplete();

        /// <summary>
        /// NA is zero, so a TaskResult that has never been set reads as NA rather than NotStarted.
        /// </summary>
        TaskResult TaskStatus();

        /// <summary>
        /// Asks the task for its current error.
        /// If <para>IsComplete</para> is True, then GetError should return -1 (NO_ERROR) if there are no errors.
        /// A user defined error value can be returned if there is an issue.
        /// </summary>
        int GetError { get; }

        /// <summary>
        /// Update carries progress and completion; UpdateHmi asks the UI to show or dismiss a
        /// prompt.
        /// </summary>
        event TaskUpdateEventHandler Update;

        event TaskHmiUpdateEventHandler UpdateHmi;
    }
}
