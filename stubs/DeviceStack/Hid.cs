// Stand-in for the Windows USB device stack (DeviceStack, compiled into IxriLix off Windows): the hid.dll calls, answered by the simulated EvlaLin HID controllers.
using System;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace IxriLix.Support
{
    /// <summary>
    /// The HID interface class and a controller's attributes and strings, read through a handle
    /// opened with Kernal32.CreateFile on its path.
    /// </summary>
    public static partial class Hid
    {
        internal static readonly Guid InterfaceGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");

        public static void HidD_GetHidGuid(ref Guid HidGuid)
        {
            HidGuid = InterfaceGuid;
        }

        public static bool HidD_GetAttributes(SafeFileHandle HidDeviceObject, ref HIDD_ATTRIBUTES Attributes)
        {
            var session = SimulatedDevices.Find(HidDeviceObject);
            if (session == null) return false;
            Attributes.VendorID = SimulatedDevices.Vid;
            Attributes.ProductID = (UInt16)session.Controller.Pid;
            Attributes.VersionNumber = session.Controller.VersionBcd;
            return true;
        }

        public static bool HidD_GetManufacturerString(SafeFileHandle HidDeviceObject, byte[] Buffer, Int32 BufferLength)
        {
            return GetString(HidDeviceObject, Buffer, BufferLength, c => "EvlaLin");
        }

        public static bool HidD_GetProductString(SafeFileHandle HidDeviceObject, byte[] Buffer, Int32 BufferLength)
        {
            return GetString(HidDeviceObject, Buffer, BufferLength, c => "EvlaLin Controller");
        }

        public static bool HidD_GetSerialNumberString(SafeFileHandle HidDeviceObject, byte[] Buffer, Int32 BufferLength)
        {
            return GetString(HidDeviceObject, Buffer, BufferLength, c => c.Serial.ToString());
        }

        /// <summary>
        /// Writes the string as zero-terminated UTF-16; fails when it does not fit.
        /// </summary>
        private static bool GetString(SafeFileHandle Handle, byte[] Buffer, Int32 BufferLength, Func<SimulatedDevices.HidController, string> Text)
        {
            var session = SimulatedDevices.Find(Handle);
            if (session == null) return false;
            byte[] text = Encoding.Unicode.GetBytes(Text(session.Controller) + "\0");
            if (text.Length > BufferLength || text.Length > Buffer.Length) return false;
            Array.Copy(text, Buffer, text.Length);
            return true;
        }
    }
}
