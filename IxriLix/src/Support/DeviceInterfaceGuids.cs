/*
 * Supplies Guid values for device lookups. The HID interface GUID is obtained on each read through
 * the Hid helper's HidD_GetHidGuid call, and the rest are built from constant strings or fields,
 * so each property read returns a new Guid.
 */
using System;

namespace IxriLix.Support
{
    public static class DeviceInterfaceGuids
    {
        public static Guid Hid
        {
            get
            {
                // HidD_GetHidGuid fills this Guid by reference, and the property returns whatever
                // the call leaves in it.
                Guid guid = default(Guid);
                IxriLix.Support.Hid.HidD_GetHidGuid(ref guid);
                return guid;
            }
        }

  
       public static Guid FtdiD2xx
       {
            get
            {
               return new Guid("219d0508-57a8-4ff5-97a1-bd86587c6c7e");
            }
       }

        public static Guid DFU
        {
            get
            {
                return new Guid(0x3FE809AB, 0xFB91, 0x4CB5, 0xA6, 0x43, 0x69, 0x67, 0x0D, 0x52, 0x36, 0x6E);
            }
        }

    }

    /// <summary>
    /// Class used to provide access to known GUIDS used in device IDs for USB device.
    /// </summary>
    public class DeviceSetupGuids
    {
        /// <summary>
        /// Static properties only, though the class itself is not static.
        /// </summary>
        public static Guid Hid
        {
            get { return new Guid("745a17a0-74d3-11d0-b6fe-00a0c90f57da"); }
        }

        public static Guid Usb
        {
            get { return new Guid("36fc9e60-c465-11cf-8056-444553540000"); }
        }

        public static Guid NoDriver
        {
            get { return new Guid(); }
        }
    }
}
