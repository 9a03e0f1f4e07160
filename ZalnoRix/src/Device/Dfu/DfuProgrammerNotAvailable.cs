/*
 * An IDfuProgramTask whose Start returns an already completed task with result DeviceNotAvailable,
 * so awaiting it finishes at once.
 */
using System.Threading.Tasks;

namespace ZalnoRix.Device.Dfu
{
    public class DfuProgrammerNotAvailable : IDfuProgramTask
    {
        public Task<EFirmwareDownloadStatus> Start()
        {
            TaskCompletionSource<EFirmwareDownloadStatus> CompletionSource = new TaskCompletionSource<EFirmwareDownloadStatus>();
            CompletionSource.SetResult(EFirmwareDownloadStatus.DeviceNotAvailable);
            return CompletionSource.Task;
        }
    }
}
