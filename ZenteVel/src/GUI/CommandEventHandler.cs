/*
 * Delegate type for handlers receiving a sender and CommandEventArgs.
 */
namespace ZenteVel.GUI
{
    public delegate void CommandEventHandler(object sender, CommandEventArgs args);
}
