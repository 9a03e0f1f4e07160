using System.Threading.Tasks;

namespace ZalnoRix.Device.Dfu
{
    public enum EFirmwareDownloadStatus
    {
        Success,
        BootloaderVersionUnsupported,
        EraseFailure,
        DownloadFailure,
        VerifyFailure,
        DeviceNotAvailable,
        CommandFailed,
        ErrorProtocol,
        UserCancelled,
        ErrorStorageOverflow,
        ImageValidationFailed,
    }

    /// <summary>
    /// Start returns one status from EFirmwareDownloadStatus; Success is the only value that is not
    /// a failure.
    /// </summary>
    public interface IDfuProgramTask
    {
        /// <summary>
        /// Reprograms the device using a specified file and returns the status asynchronously.
        /// </summary>
        Task<EFirmwareDownloadStatus> Start();
    }
}
