/*
 * An abstract base for USB devices that adds add, existing and remove hooks and exposes the
 * sDeviceInfo a subclass stores in _Info. DeviceId reads from that info, so _Info must be set
 * before either is used.
 */
using IxriLix.Device.FtdiUsb;
using IxriLix.Support;

namespace IxriLix.Device
{
    /// <summary>
    /// Class to hold USB device type and state information.
    /// </summary>
    public abstract class UsbDevice : Device
    {
        #region Prop
        protected sDeviceInfo _Info;
        #endregion

        #region Method
        public abstract void UsbAdded();
        public abstract void UsbAddedExisted();
        public abstract void UsbRemoved();
        public override int DeviceId
        {
            get { return _Info.DeviceId; }
        }

        public sDeviceInfo DeviceInfo
        {
            get { return _Info; }
        }

        /// <summary>
        /// Compares paths case-insensitively; a null argument or an unset own path returns false
        /// instead of throwing.
        /// </summary>
        public bool IsDevicePathOwner(string DevicePath)
        {
            if (DevicePath == null) return false;
            if (_Info.DevicePath == null) return false;

            if (_Info.DevicePath.Equals(DevicePath, System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
