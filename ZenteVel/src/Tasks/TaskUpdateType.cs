namespace ZenteVel.Tasks
{
    public enum TaskUpdateType
    {
        /// <summary>
        /// Finished is sent once, at the end, after any number of progress updates.
        /// </summary>
        ProgressUpdate,
        Finished,
        // The names the program's tasks use for the same updates.
        ProgressChange = ProgressUpdate,
        Done = Finished,
        TaskEnding = Finished,
        Result = Finished,
        Detail = Finished
    }
}
