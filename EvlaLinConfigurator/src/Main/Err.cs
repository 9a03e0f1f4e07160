using ZenteVel.Tasks;

namespace EvlaLinConfigurator.Main
{
    /// <summary>
    /// Task error numbers of the program's own tasks, cast to int into the task's error; the
    /// values are those of TaskError, whose texts the progress popup shows.
    /// </summary>
    public enum Err
    {
        CanceledByUiUser = TaskError.USER_CANCELED,
        ActionForcedByAuthentication = TaskError.PASSWORD_INVALID_RESET_DEVICE,
        CannotReadConfigInfoFromDevice = TaskError.PASSWORD_CANNOT_READ_FROM_Mem,
        CancelledByUserWarn = TaskError.DFU_REBOOT_USER_CANCELLED,
        DeviceInDfuFor120Seconds = TaskError.DFU_DID_NOT_LEAVE,
        InvalidArgs = TaskError.INVALIDCONFIG_PREV_TASK_NO_INFO,
        DeviceWaitTimeout = TaskError.DEVICE_WAIT_TIMEOUT,
        DeviceWaitMultDevices = TaskError.DEVICE_MULTIPLE_DEVICES,
        ResetDeviceAfterUpdateFailed = TaskError.RESET_DEVICE_FAILED
    }
}
