using System;

namespace ZenteVel.GUI
{
    /// <summary>
    /// Container for the Event Args for Commands
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// An optional value passed with the command; null unless it is set.
        /// </summary>
        public object Parameter { get; set; }
    }
}
