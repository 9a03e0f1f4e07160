/*
 * Delegate type for handlers receiving a sender and TaskHmiUpdateEventArgs.
 */
namespace ZenteVel.Tasks
{
    public delegate void TaskHmiUpdateEventHandler(object sender, TaskHmiUpdateEventArgs e);
}
