using EvlaLinConfigurator.Main.Entity;
using ZenteVel.Logging;

namespace EvlaLinConfigurator.Library
{
    /// <summary>
    /// The controllers in DFU mode, through the device factory.
    /// </summary>
    public static partial class DfuUtil
    {
        /// <summary>
        /// Number of controllers in DFU mode; 0 before the device search has started.
        /// </summary>
        public static int NumOfDevicesInDfuMode()
        {
            return DeviceEntity.Factory == null ? 0 : DeviceEntity.Factory.GetNumOfDevicesInDfuMode();
        }

        /// <summary>
        /// Tells the controllers in DFU mode to leave it and start their firmware, so that they
        /// come back as HID devices.
        /// </summary>
        public static void LeaveDfuMode()
        {
            if (DeviceEntity.Factory == null || !DeviceEntity.Factory.LeaveDfuMode())
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "DfuUtil>LeaveDfuMode: No controller left DFU mode.");
            }
        }
    }
}
