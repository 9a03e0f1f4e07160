using ZenteVel.Tasks;

namespace ZenteVel.DFU
{
    /// <summary>
    /// Task error codes that Dfu sets for the failed programming results; they lie in the
    /// 3000 block of <see cref="TaskError"/> beside the other DFU codes.
    /// </summary>
    public enum DfuError
    {
        UserCancel = TaskError.USER_CANCELED,
        CommandFailure = TaskError.DFU_COMMAND_FAILED,
        StorageOverFlow = 3024,
        ImageValidationFailed = 3025,
        ProtocolError = 3026,
    }
}
