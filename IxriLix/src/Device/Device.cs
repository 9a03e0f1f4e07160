using IxriLix.Device_Factory;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Sch;
using IxriLix.Protocols;
using ZenteVel.Logging;
using IxriLix.Main.Logging;

namespace IxriLix.Device
{
    /// <summary>
    /// A representation of a physical hardware device.
    /// </summary>
    public abstract class Device
    {
        /// <summary>
        /// Identifies the device to its scheduler and in callbacks.
        /// </summary>
        public abstract int DeviceId { get; }
        public abstract void Terminate();
    }
}
