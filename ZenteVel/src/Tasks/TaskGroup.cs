using System;
using System.Threading;

using ZenteVel.Logging;
using ZenteVel.Devices;

namespace ZenteVel.Tasks
{
    /// <summary>
    ///     <para>Manages a set of related tasks as a group.</para>
    ///     <para>Allows the ability to manage threading issues and buffering commands using a queue system.</para>
    /// </summary>
    public class TaskGroup
    {
        /// <summary>
        /// Groups waiting because a device they need is reserved. Kept in arrival order;
        /// ProcessBuffer always restarts the first one.
        /// </summary>
        private static System.Collections.Generic.List<TaskGroup> _BufferedTasks = new System.Collections.Generic.List<TaskGroup>();

        public static event EventHandler Started;
        /// <summary>
        /// Groups that have been started but not finished, including ones still waiting in the
        /// buffer, since Start adds to this list before CanStart decides.
        /// </summary>
        private static System.Collections.Generic.List<TaskGroup> _CurrentTasks = new System.Collections.Generic.List<TaskGroup>();
        /// <summary>
        /// Devices held by running groups that asked for a reservation. Matching is by Key and
        /// SerialNumber, but release removes by the DeviceIdent instance itself.
        /// </summary>
        private static System.Collections.Generic.List<DeviceIdent> _CurrentReservedList = new System.Collections.Generic.List<DeviceIdent>();

        private bool _Hidden;
        private System.Collections.Generic.List<ITask> _TaskGroupTasks = new System.Collections.Generic.List<ITask>();
        private CancellationTokenSource _Cancel;
        private System.Collections.Generic.List<DeviceIdent> _RequiredList = new System.Collections.Generic.List<DeviceIdent>();
        private int _CurrentTaskIndex;
        private System.Collections.Generic.List<string> _TaskNames = new System.Collections.Generic.List<string>();
        private bool _Started;
        private bool _Finished;
        /// <summary>
        /// Stays -1 unless a task reports an error or StartExclusive refuses to start.
        /// </summary>
        private int _ErrorCode = TaskError.NO_ERROR;
        private bool _Reserve;
        private string _Name;
        private bool _AutoCloseStatusWhenFinished;
        /// <summary>
        /// Period of the hang timer. Each tick adds this many seconds to HangTime, so 45 seconds of
        /// silence gives 45, and 90 seconds gives 90.
        /// </summary>
        private const int HANG_TIME_IN_SECONDS = 45; // 45 sec.
        private Timer _Tmr_Hang;
        private int _HangTime;
        private int _Progress;

        private static void OnStarted(TaskGroup TaskGrp)
        {
            EventArgs e = new EventArgs();
            if (Started != null)
                Started(TaskGrp, e);
        }

        /// <summary>
        ///     <para>Gets the number of TaskGroups in the NFV tasked queue.</para>
        /// </summary>
        public static int NumOfGroupsInBuffer
        {
            get
            {
                // Counts started groups as well as waiting ones. A buffered group is in both
                // lists, so it is counted twice.
                return (_BufferedTasks.Count + _CurrentTasks.Count);
            }
        }

        /// <summary>
        ///     <para>Checks to see if there are any tasks currently running.</para>
        /// </summary>
        /// <returns>True if tasks are running, False if not.</returns>
        public static bool AreTasksExecuting()
        {
            // Check the current tasks.
            if (_CurrentTasks.Count > 0)
                return true;

            return false;
        }

        /// <summary>
        ///     <para>Clears all the tasks from the NFV NI tasked queue.</para>
        ///     <para>Will not end any already running tasks.</para>
        /// </summary>
        public static void ClearBufferedTasks()
        {
            // Clear out buffered tasks. 
            _BufferedTasks.Clear();
        }

        /// <summary>
        ///     <para>Gets a TaskGroup where it currently contains a specific task that is being executed.</para>
        /// </summary>
        /// <param name="Task">A specific task to search for amongst all TaskGroups.</param>
        /// <returns>The TaskGroup that contains the specified task. Null if not found.</returns>
        public static TaskGroup GetTaskGroup(ITask Task)
        {
            // Loop through all on-going TaskGroups
            foreach (TaskGroup taskGrp in _CurrentTasks)
            {
                // Check if this TaskGrp's list contains the task.
                if (taskGrp.Contains(Task))
                    // Return this TaskGroup.
                    return taskGrp;
            }
            // Return nothing.
            return null;
        }
        /// <summary>Determine if the task can be started or needs to be buffered.</summary>
        private static bool CanStart(TaskGroup TaskGrp)
        {
            // Check if none of its devices are reserved yet and this task group wants a reservation.
            if (TaskGrp._Reserve && !IsReserved(TaskGrp._RequiredList))
            {
                // Loop through the list and reserve the devices. Add to the CurrentReservedList for future requesters.
                foreach (DeviceIdent Devices in TaskGrp._RequiredList)
                {
                    // Devices are reserved only when none of them is already reserved. A reserving
                    // group that overlaps an existing reservation falls through to the overlap check
                    // below and is buffered.
                    _CurrentReservedList.Add(Devices);
                }
                // The task group will be started, so it no longer waits in the buffer.
                _BufferedTasks.Remove(TaskGrp);
                // Allow the task group to start.
                return true;
            }

            // Check task to see if the REQUIRED devices are reserved.
            if (IsReserved(TaskGrp._RequiredList))
            {
                // Task group contains devices that are already reserved. Buffer the necessary Tasks.
                if (_BufferedTasks.IndexOf(TaskGrp) < 0)
                {
                    // Add the tasks to the queue buffer.
                    _BufferedTasks.Add(TaskGrp);

                    // Display a message that the task is being delayed!
                    TaskGrp.OnMessageUpdate(TaskGrp, TaskGroupUpdate.Delayed);
                }
                // The task group needs to be buffered.
                return false;
            }
            // The task group does not need to be buffered.

            // Check if the requested task group that can be started was previously buffered.
            if (_BufferedTasks.IndexOf(TaskGrp) > -1)
                // Yes, remove the requested task group since it will be started.
                _BufferedTasks.Remove(TaskGrp);

            // Continue onward. There are no hardware conflicts.
            return true;
        }
       
        /// <summary>Checks whether any of the specified devices is already reserved.</summary>
        /// <remarks>True if a device is already reserved. False if all devices are free.</remarks>
        private static bool IsReserved(System.Collections.Generic.List<DeviceIdent> ItemsToCheck)
        {
            // With no requirements, or with nothing reserved, there can be no conflict.
            if (ItemsToCheck == null || ItemsToCheck.Count == 0 || _CurrentReservedList.Count == 0)
                return false;
            
            foreach (DeviceIdent RequestDevice in ItemsToCheck)
            {
                foreach (DeviceIdent AlreadyReservedDevice in _CurrentReservedList)
                {
                    // Identity here is Key plus SerialNumber, not reference equality.
                    if (RequestDevice.Key == AlreadyReservedDevice.Key && RequestDevice.SerialNumber == AlreadyReservedDevice.SerialNumber)
                        // Device already taken.
                        return true;
                }
            }
            // Device is free.
            return false;
        }

        /// <summary>Determines if other instruments are buffered and releases reservation on the tasks that have been completed.</summary>
        private static void ProcessBuffer(TaskGroup TaskGrp)
        {
            // Release the lock on the reserved devices
            if (TaskGrp._Reserve)
            {
                // Loop through the devices in this lock and remove from the global list so other tasks can take the 
                // reserved devices.
                foreach (DeviceIdent Device in TaskGrp._RequiredList)
                {
                    // Erase this instrument from the reserved list.
                    _CurrentReservedList.Remove(Device);
                }
            }

            // Check if there are any queued tasks.
            if (_BufferedTasks.Count == 0)
                // No buffered tasks. Go home!
                return;

            // Run the next queued task.
            _BufferedTasks[0].Start();
        }

        /// <summary>
        ///     <para>This handler is called when a TaskGroup update occurs.</para>
        /// </summary>
        /// <param name="sender">A reference to the TaskGroup.</param>
        /// <param name="e">Arguments pertaining to the TaskGroup.</param>
        public delegate void DeviceListUpdateHandler(TaskGroup sender, TaskGroupUpdateEventArgs e);

        /// <summary>
        ///     <para>This event is raised whenever the status of the TaskGroup changes.</para>
        /// </summary>
        public event DeviceListUpdateHandler UpdateEvent;

        /// <summary>
        /// Hidden groups raise no update events, including Delayed, Error and Success.
        /// </summary>
        private void OnMessageUpdate(TaskGroup TaskGrp, TaskGroupUpdate Type)
        {
            // Check if this is a hidden task group.
            if (TaskGrp._Hidden)
                // This Task Group is not to be notified of.
                return;

            // Create a delegate to call the event sink.
            TaskGroupUpdateEventArgs e = new TaskGroupUpdateEventArgs(TaskGrp, TaskGrp.CurrentTaskIndex, Type, TaskGrp._Progress);

            // Check if any events are listening
            if (UpdateEvent != null)
                // Raise the event.
                UpdateEvent(TaskGrp, e);
        }

        /// <summary>
        ///     <para>This event is raised whenever it is time to update the GUI.</para>
        /// </summary>
        public event TaskHmiUpdateEventHandler UpdateHmi;

        private void OnHmiUpdate(TaskHmiGuiType GuiType, ZenteVel.GUI.TaskProgress.IProgressUserPromptGui Hmi, TaskHmiMode Mode)
        {
            // Create a delegate to call the event sink.
            TaskHmiUpdateEventArgs e = new TaskHmiUpdateEventArgs(GuiType, Hmi, Mode);

            // Check if any events are listening
            if (UpdateHmi != null)
                // Raise the event.
                UpdateHmi(this, e);
        }

        /// <summary>
        ///     <para>This event is raised when all tasks are complete.</para>
        /// </summary>
        public event EventHandler Finished;

        /// <summary>
        /// The sender passed to Finished is the TaskResult, not the TaskGroup, so handlers must
        /// cast it to TaskResult.
        /// </summary>
        private void OnFinished(TaskResult Result)
        {
            EventArgs e = new EventArgs();
            if (Finished != null)
                Finished(Result, e);
        }

        /// <summary>
        ///     <para>Called from the main user interface thread!</para>
        /// </summary>
        /// <param name="RequiredDevices">The list of required devices that MUST all be open for the TaskGroup to execute.</param>
        public TaskGroup(System.Collections.Generic.List<DeviceIdent> RequiredDevices)
        {
            // Check if we have any devices at all.
            if (RequiredDevices != null)
                // Yes. Store the devices.
                _RequiredList = RequiredDevices;
            // Create the cancellation token.
            _Cancel = new CancellationTokenSource();
            // The timer is created stopped; Start arms it.
            _Tmr_Hang = new Timer(Tmr_Hang_Elapsed);
        }

        /// <summary>
        ///     <para>Gets or Sets whether the mGroup is reserved or not.</para>
        ///     <para>If set to true, no other mGroups will run until this mGroup has completed.</para>
        /// </summary>
        public bool Reserve
        {
            get
            {
                return _Reserve;
            }
            set
            {
                // Chage the reservation status only if the mGorup is not started.
                if (_Started)
                    // Immediately exit
                    return;

                // Set the reservation status.
                _Reserve = value;
            }
        }

        /// <summary>
        ///     <para>Gets or Sets the list of required devices that must be open for the TaskGroup to execute.</para>
        /// </summary>
        public System.Collections.Generic.List<DeviceIdent> RequiredList
        {
            get { return _RequiredList; }
            // A null value clears the current list in place. Callers holding that list instance
            // will also see it emptied.
            set
            {
                // Check if the TaskGroup is started.
                if (_Started)
                    // Cannot change devices once started.
                    return;

                // Check if we have any new devices at all.
                if (value != null)
                    // Yes. Store the devices.
                    _RequiredList = value;
                else
                    // Erase the saved devices.
                    _RequiredList.Clear();
            }
        }

        /// <summary>
        ///     <para>Gets or Sets whether the TaskGroup should by hidden from the TaskList.</para>
        ///     <para>True hides it, False shows it.</para>
        /// </summary>
        public bool Hidden
        {
            get
            {
                return _Hidden;
            }
            set
            {
                _Hidden = value;
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        /// <summary>
        ///     <para>Gets the current task index of all the tasks within the TaskGroup.</para>
        /// </summary>
        public int CurrentTaskIndex
        {
            get
            {
                return _CurrentTaskIndex;
            }
        }

        /// <summary>
        ///     <para>Gets the total number of tasks within the TaskGroup.</para>
        /// </summary>
        public int NumOfTasks
        {
            get
            {
                return _TaskGroupTasks.Count;
            }
        }

        /// <summary>
        ///     <para>Gets the task object from the TaskGroup at the current task index.</para>
        /// </summary>
        public ITask CurrentTask
        {
            // Throws when the group has no tasks.
            get { return _TaskGroupTasks[_CurrentTaskIndex]; }
        }

        /// <summary>
        ///     <para>Gets the task name of the tasks within the TaskGroup at the current task index.</para>
        /// </summary>
        public string TaskName { get { return _TaskNames[_CurrentTaskIndex]; } }

        /// <summary>
        ///     <para>Gets the last reported error from the task that has finished execution.</para>
        /// </summary>
        public int ErrorCode { get { return _ErrorCode; } }

        /// <summary>
        ///     <para>Sets whether the status popup window will automatically close and
        ///     process the finished signal to upper levels. 
        ///     For example: set to false to leave a popup window open after finished to show pass/fail status.</para>
        ///     <para>The default will automatically close and process the finished signal.</para>
        /// </summary>
        public bool AutoClose
        {
            get { return _AutoCloseStatusWhenFinished; }
            set { _AutoCloseStatusWhenFinished = value; }
        }
        
        /// <summary>
        ///     <para>Gets the progress of the currently running Task. 0 to 100.</para>
        /// </summary>
        public int Progress { get { return _Progress; } }

        /// <summary>
        ///     <para>
        ///         Gets whether all the tasks are finished from analyzing the required list.
        ///     </para>
        /// </summary>
        public bool IsFinished
        {
            get { return _Finished; }
        }

        /// <summary>
        ///     <para>Gets the time in seconds that the TaskGroup has gone without sending any status updates or receiving any HID/VISA I/O.</para>
        /// <para>Signifies that the TaskGroup has hung.</para>
        /// </summary>
        public int HangTime { get { return _HangTime; } }

        /// <summary>
        ///     <para>Adds the Task to the TaskGroup's contained list.</para>
        ///     <para>Must be called from the main UI thread!</para>
        /// </summary>
        /// <param name="task">The task to add.</param>
        public void AddTask(ITask task, string TaskName = null)
        {
            // Tasks and names share an index, so both lists must always be added to together.
            _TaskGroupTasks.Add(task);
            _TaskNames.Add(TaskName);
        }

        /// <summary>
        ///     <para>Starts the task group only after all other task groups have completed.</para>
        /// </summary>
        public void StartExclusive()
        {
            // Check if there are any other task groups running.
            if (_CurrentTasks.Count > 0)
            {
                // Return an error for another task group running.
                _ErrorCode = TaskError.TASKGROUP_NOT_EXCLUSIVE;
                // Tell the group that it just got finished.
                TaskGroupFinished(TaskResult.Error);
                // The refused group still goes through TaskGroupFinished. That fires Finished with
                // Error, disposes the hang timer, and starts the first buffered group.
                return;
            }
            // No other tasks running, start!
            Start();
        }

        /// <summary>
        ///     <para>Starts the TaskGroup.</para>
        ///     <para>Must be called from the main UI thread!</para>
        /// </summary>
        public void Start()
        {
            // Add the task to the list so we can keep track of multiple ongoing tasks.
            if (!_CurrentTasks.Contains(this))
                _CurrentTasks.Add(this);
            // Check if they are overlapping in hardware requirements.
            if (CanStart(this))
            {

                // Start on an empty group throws when it reaches _TaskGroupTasks[0], after Started
                // and the Started and NewTask updates have already been sent.
                OnStarted(this);

                // Send buffered notification
                OnMessageUpdate(this, TaskGroupUpdate.Started);

                // Mark as start in case we need to prevent any future changes.
                _Started = true;

                // Send new task notification.
                OnMessageUpdate(this, TaskGroupUpdate.NewTask);

                // Create the attachment to the task.
                _TaskGroupTasks[0].Update += new TaskUpdateEventHandler(TaskNotification);

                // Create the attachment to the hmi task update.
                _TaskGroupTasks[0].UpdateHmi += new TaskHmiUpdateEventHandler(TaskHmiUpdateNotification);

                // Start hang timer.
                _Tmr_Hang.Change(HANG_TIME_IN_SECONDS * 1000, HANG_TIME_IN_SECONDS * 1000);

                // Knicker things into motion.
                _TaskGroupTasks[0].Start(null, _Cancel.Token);
            }
        }

        /// <summary>
        ///     <para>Cancels the currently running Task.</para>
        /// </summary>
        public void Cancel()
        {
            // The token is only passed to the tasks; this group does not stop on its own. It ends
            // only when the running task reports Finished or Error.
            _Cancel.Cancel();
        }
        
        /// <summary>
        ///     <para>Gets the name of the task specified by the TaskIndex.</para>
        /// </summary>
        /// <param name="TaskIndex">The TaskIndex to retrieve the task name for.</param>
        public string GetTaskName(int TaskIndex)
        {
            // Check for an invalid index value
            if (TaskIndex < 0)
                return null;

            // Check for TaskIndex out of bounds
            if (TaskIndex > (_TaskNames.Count - 1))
                return null;

            // Return the task name.
            return _TaskNames[TaskIndex];
        }

        /// <summary>
        ///     <para>Gets the ITask object specified by the TaskIndex.</para>
        /// </summary>
        /// <param name="TaskIndex">The TaskIndex to retrieve the ITask object for.</param>
        public ITask GetTask(int TaskIndex)
        {
            // Check for an invalid index value
            if (TaskIndex < 0)
                return null;

            // Check for TaskIndex out of bounds
            if (TaskIndex > (_TaskGroupTasks.Count - 1))
                return null;

            // Return the task.
            return _TaskGroupTasks[TaskIndex];
        }

        /// <summary>
        ///     <para>Processes a task that has finished from TaskGroup.TaskNotification.</para>
        /// </summary>
        /// <param name="Task">A reference to the task that finished up executing.</param>
        /// <remarks>Handles error checks and the progress value. Starts the next task.</remarks>
        private void Process(ITask Task)
        {
            // Any result other than Finished or Error leaves the group waiting, and it never
            // advances.
            if (Task == null)
                throw new ArgumentNullException("Task");

            // Retrieve the result from the finished task to see if it had passed or failed.
            TaskResult result = Task.TaskStatus();

            // Check if it passed.
            if (result == TaskResult.Finished)
            {
                // Check if the taskgroup has something wrong internally. (TaskGroup is broken since the list isn't initializing)
                if (_TaskGroupTasks == null)
                    throw new InvalidOperationException("_TaskGroupTasks is null.");

                // Check if we are at the last task index.
                if (_CurrentTaskIndex >= (_TaskGroupTasks.Count - 1))
                {
                    // Call the task finish thingy
                    TaskGroupFinished(result);
                }
                else
                {
                    // Do it again! Load the next task, will loop if need be.
                    _CurrentTaskIndex++;

                    // Update the TaskGroup Progress.
                    UpdateProgress();

                    // Send new task notification.
                    OnMessageUpdate(this, TaskGroupUpdate.NewTask);

                    // Check that the TaskGroup is broken (TaskGroup's task list is broken).
                    if (_TaskGroupTasks[_CurrentTaskIndex] == null)
                        throw new InvalidOperationException("_TaskGroupTasks at index " + _CurrentTaskIndex.ToString() + " is null.");

                    // Create the attachment to the next task.
                    _TaskGroupTasks[_CurrentTaskIndex].Update += new TaskUpdateEventHandler(TaskNotification);

                    // Create the attachment to the hmi task update.
                    _TaskGroupTasks[_CurrentTaskIndex].UpdateHmi += new TaskHmiUpdateEventHandler(TaskHmiUpdateNotification);

                    // Start the next task in the list!
                    _TaskGroupTasks[_CurrentTaskIndex].Start(Task, _Cancel.Token);
                }
            }
            else if (result == TaskResult.Error)
            {
                // Store the task's reported error code if available.
                _ErrorCode = Task.GetError;

                // Call the task finish thingy
                TaskGroupFinished(result);
            }
        }

        /// <summary>
        /// Every update, progress or finish, counts as activity and resets the hang timer.
        /// </summary>
        private void TaskNotification(Object sender, TaskUpdateEventArgs e)
        {
            // Update Hang ResetHangTimer
            ResetHangTimer();

            // Check if a task has finished
            if (e.Reason == TaskUpdateType.Finished)
            {
                // Pass the sender as an ITask object.
                ITask RecvTask = (ITask)sender;

                // Remove the attachment to the previous task
                RecvTask.Update -= new TaskUpdateEventHandler(TaskNotification);

                // Remove the attachment.
                RecvTask.UpdateHmi -= new TaskHmiUpdateEventHandler(TaskHmiUpdateNotification);

                // Process it
                Process(RecvTask);
            }

            // Check if a task has reported progress
            if (e.Reason == TaskUpdateType.ProgressUpdate)
            {
                // It is not as such necessary that every task in the group reports progress.
                // Therefore, we start the calculation and manual averaging from the index of the running task.

                // Pass the sender as an ITaskProgress object.
                ITaskProgress RecvTaskProg = (ITaskProgress)sender;

                // Calculate progress
                UpdateProgress(RecvTaskProg);

                // Send new task notification.
                OnMessageUpdate(this, TaskGroupUpdate.Progress);
            }
        }

        /// <summary>
        /// HMI traffic also counts as activity for hang detection.
        /// </summary>
        private void TaskHmiUpdateNotification(Object sender, TaskHmiUpdateEventArgs e)
        {
            ResetHangTimer();

            OnHmiUpdate(e.HmiType, e.Hmi, e.Mode);
        }

        /// <summary>
        /// Integer arithmetic. With 3 tasks at index 1 and a task progress of 60: 33*1 + 60/3 = 53.
        /// Because 100/NumOfTasks truncates, the last task can never reach 100; completion sets it
        /// directly.
        /// </summary>
        private void UpdateProgress(ITaskProgress TaskProgress)
        {
            // Set the progress value for via the formula: ( ((100 / Total Num of Tasks) * Current Task Index) + (Progress of Current Task / Total Num of Tasks) )
            // Logs, Consts, IO tasks typically has progress value of 0.
            // Do not ResetHangTimer(); this gets called again a few instructions later from the caller, also to send a progress event.

            _Progress = ((100 / NumOfTasks) * _CurrentTaskIndex) + (
                (TaskProgress != null && TaskProgress.HasProgress()
                ? TaskProgress.GetProgress()
                : 0) / NumOfTasks);
        }

        /// <summary>
        /// Progress at the start of a task. With 4 tasks at index 2 this gives 25*2 = 50.
        /// </summary>
        private void UpdateProgress()
        {
            // Done with previous task. Progress should be = to task index progress.
            _Progress = ((100 / NumOfTasks) * _CurrentTaskIndex);
        }

        private void UpdateProgressToComplete()
        {
            _Progress = 100;
        }

        /// <summary>
        /// Order matters. The timer is stopped before the group leaves _CurrentTasks, and Finished
        /// fires before ProcessBuffer starts the next buffered group. The Error or Success update
        /// is sent only after that.
        /// </summary>
        private void TaskGroupFinished(TaskResult Result)
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, 
                "TaskGroup>TaskGroupFinished: Entered.");

            // Disable and Dispose of the Hang Tmer
            DisableAndDisposeHangTimer();

            UpdateProgressToComplete();

            // Mark the TaskGroup as finished
            _Finished = true;

            // Erase the task group from the array.
            _CurrentTasks.Remove(this);

            // Call the task finish handler.
            OnFinished(Result);

            // If there are any buffered pending tasks, retrieve now.
            ProcessBuffer(this);

            if (Result == TaskResult.Error)
                OnMessageUpdate(this, TaskGroupUpdate.Error);
            else
                OnMessageUpdate(this, TaskGroupUpdate.Success);

            Log.Logger.LogEvent(LogEventType.Information,
                0, "----- TaskGroup>TaskGroupFinished: Entered. -----");
        }

        /// <summary>
        /// Unused by the shown code; a group with no tasks counts as finished.
        /// </summary>
        private bool IsTaskGroupFinished()
        {
            foreach (ITask task in _TaskGroupTasks)
            {
                if (!task.IsComplete()) return false;
            }
            return true;
        }

        private bool Contains(ITask TaskToFind)
        {
            // Loop through our list of tasks.
            foreach (ITask task in _TaskGroupTasks)
            {
                // Check if the task matches
                if (task == TaskToFind)
                    // Yes, we have found the ITask object. This taskgroup contains this ITask.
                    return true;
            }
            // We haven't found the ITask within this list. Not contained.
            return false;
        }

        // Hang Timer Functions

        // Check if the TaskGroup has been hung.
        private void Tmr_Hang_Elapsed(Object StateInfo)
        {
            // Send a notification of the time and the hang state.
            _HangTime += HANG_TIME_IN_SECONDS;

            // Create to execute in the name of the hwi hmi thread.
            UiContext.CurrentContext.Post(o =>
            {

                // Send a hang notification.
                OnMessageUpdate(this, TaskGroupUpdate.TaskHang);


            }, null);
        }

        // Called when a notification is sent from one of the tasks.
        private void ResetHangTimer()
        {
            // Reset the ResetHangTimer to zero.
            _Tmr_Hang.Change(HANG_TIME_IN_SECONDS * 1000, HANG_TIME_IN_SECONDS * 1000);

            // Check if we need to send a notification that 
            // the device has resumed all communcations.
            if (_HangTime > 0)
            {
                // Now reset the zero
                _HangTime = 0;

                // Create to execute in the name of the hwi hmi thread.
                UiContext.CurrentContext.Post(o =>
                {

                    // Send a hang reset notification.
                    OnMessageUpdate(this, TaskGroupUpdate.TaskHangReset);

                }, null);

            }
        }

        /// <summary>
        /// The timer is disposed here and never recreated, so a finished group cannot be started
        /// again.
        /// </summary>
        private void DisableAndDisposeHangTimer()
        {
            // Kill the timer.
            _Tmr_Hang.Change(Timeout.Infinite, Timeout.Infinite);

            // Dispose and set to nothing.
            _Tmr_Hang.Dispose();

            // Set the hang time back to 0.
            _HangTime = 0;
        }

        /// <summary>
        /// TaskGroup Update event arguments.
        /// </summary>
        public class TaskGroupUpdateEventArgs : EventArgs
        {
            /// <summary>
            /// C'tor
            /// </summary>
            public TaskGroupUpdateEventArgs(TaskGroup TaskGroup, int TaskIndex, TaskGroupUpdate Reason, int Progress)
            {
                this.TaskIndex = TaskIndex;
                this.Reason    = Reason;
                this.Progress = Progress;
                this.TaskGroup = TaskGroup;
            }

            /// <summary>
            /// Gets the TaskGroup that created the event.
            /// </summary>
            public TaskGroup TaskGroup { get; }

            /// <summary>
            /// Gets the current task index within the TaskGroup.
            /// </summary>
            public int TaskIndex { get; }

            /// <summary>
            /// Gets the reason a new task index was sent.
            /// </summary>
            public TaskGroupUpdate Reason { get; }

            /// <summary>
            /// Gets the progress of the current task within the TaskGroup.
            /// </summary>
            public int Progress { get; }
        }
    }
}
