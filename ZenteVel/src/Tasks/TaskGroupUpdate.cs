/*
 * Kinds of update a task group reports, from Started through Success or Error.
 */
namespace ZenteVel.Tasks
{
    public enum TaskGroupUpdate
    {
        Started,
        Delayed,
        NewTask,
        Progress,
        TaskHang,
        TaskHangReset,
        Success,
        Error
    }
}
