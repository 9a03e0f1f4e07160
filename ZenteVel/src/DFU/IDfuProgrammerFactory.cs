/*
 * Declares starting a firmware load from a DfuFile, returning an IDfuProgramTask tied to given
 * progress and cancel control.
 */
using ZalnoRix.Device.Dfu;
using ZenteVel.DFU;

namespace ZenteVel.Dfu
{
    public interface IDfuProgrammerFactory
    {
        IDfuProgramTask LoadFirmware(DfuFile FirmwareFile, TaskStatusAndControl ProgressAndCancelation);
    }
}
