/*
 * Device states, running from unknown or removed through driver, device and communication faults
 * to ready, then entering and being in DFU mode.
 */
namespace EvlaLinConfigurator.Main.Entity
{
    internal enum DeviceStatus
    {
        Unknown,
        Removed,
        NoDriver,
        DriverProblem,
        DeviceProblem,
        NoComms,
        NoConfig,
        Ready,
        EnteringDfuMode,
        InDfuMode
    }
}
