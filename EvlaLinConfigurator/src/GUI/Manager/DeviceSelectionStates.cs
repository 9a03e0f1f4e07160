/*
 * Flag set where DoNotShow, being zero, means neither flag is set.
 */
using System;

namespace EvlaLinConfigurator.GUI.Manager
{
    [Flags]
    public enum DeviceSelectionStates
    {
        DoNotShow = 0,
        Ready = 1,
        NoConfig = 2
    }
}
