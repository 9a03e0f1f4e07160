namespace ZenteVel.Tasks
{
    public enum TaskUpdateType
    {
        /// <summary>
        /// Finished is sent once, at the end, after any number of progress updates.
        /// </summary>
        ProgressUpdate,
        Finished
    }
}
