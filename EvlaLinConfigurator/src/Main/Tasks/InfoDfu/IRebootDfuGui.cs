/*
 * Lets a DFU reboot task register a cancel handler and push status updates to a view.
 */
using System;

namespace EvlaLinConfigurator.Main.Tasks.InfoDfu
{
    public interface IRebootDfuGui
    {
        void RegisterCancelCallback(Action Callback);
        void UpdateStatus(ProgramModeDevices DfuState, DeviceState ControllerState);
    }
}
