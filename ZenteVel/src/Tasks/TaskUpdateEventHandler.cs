/*
 * Delegate type for handlers receiving a sender and TaskUpdateEventArgs.
 */
namespace ZenteVel.Tasks
{
    public delegate void TaskUpdateEventHandler(object sender, TaskUpdateEventArgs e);
}
