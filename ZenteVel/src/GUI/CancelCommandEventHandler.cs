/*
 * Delegate type for handlers receiving a sender and CancelCommandEventArgs.
 */
namespace ZenteVel.GUI
{
    public delegate void CancelCommandEventHandler(object sender, CancelCommandEventArgs args);
}
