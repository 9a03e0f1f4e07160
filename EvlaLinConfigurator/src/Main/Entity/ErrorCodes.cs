using ZenteVel.Tasks;

namespace EvlaLinConfigurator.Main.Entity
{
    /// <summary>
    /// Task error numbers of the device tasks; the values are those of TaskError.
    /// </summary>
    internal static class ErrorCodes
    {
        public const int CancelRequested = TaskError.USER_CANCELED;
        public const int NoDataSource = TaskError.DEVICE_PREVIOUS_TASK_NO_SETTINGS;
        public const int NoSourceData = TaskError.DEVICE_PREVIOUS_TASK_NO_SETTINGS_DS;
        public const int IncomptibleDataMemMap = TaskError.DEVICE_ITASKSOUCE_MEMMAP_MISMATCH;
        public const int CommunicationsFailed = TaskError.DEVICE_SENDMSG_ERROR;
    }
}
