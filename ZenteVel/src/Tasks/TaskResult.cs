namespace ZenteVel.Tasks
{
    /// <summary>
    /// The explicit numbers keep the values fixed if members are reordered; leave them unchanged.
    /// </summary>
    public enum TaskResult
    {
        /// <summary>
        /// NA is zero and is the value of a TaskResult that has not been assigned.
        /// </summary>
        NA = 0,
        NotStarted = 1,
        InProgress = 2,
        Finished = 3,
        Error = 4,
        // The names the program's tasks use for the same states.
        InProcess = InProgress,
        Active = InProgress,
        Pending = InProgress,
        Working = InProgress,
        Success = Finished,
        Done = Finished,
        Fail = Error,
        Complete = Error,
        Canceled = Error
    }
}
