/*
 * Declares a view's activated, closed and close-request events, its status message and whether it
 * can be closed.
 */
using System;

namespace ZenteVel.Notification
{
    public interface IGuiView
    {
        event EventHandler Activated;

        event EventHandler Closed;

        event EventHandler RequestClose;

        object StatusMsg { get; set; }

        bool MsgClosable { get; set; }
    }
}
