using IxriLix.Main.Entry_Point;

namespace IxriLix.Device_Factory
{
    /// <summary>
    /// How a device reports request results, progress and its own changes to the factory.
    /// </summary>
    public interface IDeviceHasUpdate
    {
        void MessageUpdate(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType);

        void ProgressUpdate(int DeviceId, DataRequest Dr, int Progress);

        void DeviceInfoUpdate(int DeviceId, DevEvtStatus Status);
    }
}
