using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace IxriLix.Main.Entry_Point
{
    public class DeviceSearchId
    {
        private string _Vid;
        private string _ManufactDesc;
        private string _Pid;
        private string _DeviceDesc;
        private string _SerialNum;

        /// <summary>
        /// Create DeviceId instance, validates input information.
        /// </summary>
        /// <param name="VID">USB VID in hex string</param>
        /// <param name="ManufactDesc"></param>
        /// <param name="PID">USB PID in hex string</param>
        /// <param name="DeviceDesc"></param>
        /// <param name="SerialNumber"></param>
        /// <returns></returns>
        public static DeviceSearchId Create(string VID, string ManufactDesc, string PID, string DeviceDesc, string SerialNumber)
        {
            UInt16 vidTest;
            UInt16 pidTest;
            // A null or non-hex VID fails to parse, and Create then returns null.
            Boolean vidParse = UInt16.TryParse(VID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out vidTest);
            Boolean pidParse;

            // A null PID means any PID and passes validation; an empty or non-hex PID fails it.
            if (PID != null)
            {
                pidParse = UInt16.TryParse(PID, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out pidTest);
            }
            else
            {
                pidTest = 0;
                pidParse = true;
            }
            
            // Always true for UInt16; the parse result alone decides validity.
            if (vidParse && (vidTest <= 0xFFFF))
            {
                if( pidParse && (pidTest <= 0xFFFF))
                {
                    return new DeviceSearchId(VID, ManufactDesc, PID, DeviceDesc, SerialNumber);
                }
            }

            return null;
        }

        /// <summary>
        /// Create DeviceId instance, validates input information.
        /// </summary>
        /// <param name="VID">USB VID in hex string</param>
        /// <param name="ManufactDesc"></param>
        /// <returns></returns>
        public static DeviceSearchId Create(string VID, string ManufactDesc)
        {
            return DeviceSearchId.Create(VID, ManufactDesc, null, null, null);
        }

        /// <summary>
        /// Create DeviceId instance, validates input information.
        /// </summary>
        /// <param name="VID">USB VID in hex string</param>
        /// <param name="ManufactDesc"></param>
        /// <param name="PID">USB PID in hex string</param>
        /// <param name="DeviceDesc"></param>
        /// <returns></returns>
        public static DeviceSearchId Create(string VID, string ManufactDesc, string PID, string DeviceDesc)
        {
            return DeviceSearchId.Create(VID, ManufactDesc, PID, DeviceDesc, null);
        }

        /// <summary>
        /// Create DeviceId instance, validates input information.
        /// </summary>
        /// <param name="DevicePath">Full Device path in string format A377xxx###</param>
        /// <returns></returns>
        public static DeviceSearchId Create(string DevicePath)
        {
            //.....................Extract the information from the path
            // A377 then VID and then PID
            // We have a path such as
            // Path[0] = (what ever the start of the driver path is)
            // Path[1] = Vid/Pid etc
            // pathSerialNumber = Serial number and backslash.

            string[] SplitPath = DevicePath.Split('#');
            string[] Part1Split = SplitPath[1].Split('&');
            // Example: a second field of "VID_1234&PID_ABCD" gives VID "1234" and PID "ABCD". The
            // third field is used whole as the serial number.
            return new DeviceSearchId(Part1Split[0].Substring(4), null, Part1Split[1].Substring(4), null, SplitPath[2]);
        }

        //..................................... Internal/Friend functionality..............................................

        /// <summary>
        /// Search string
        /// </summary>
        internal static bool Contains(List<DeviceSearchId> Devices, string StringToCompare)
        {
            foreach(DeviceSearchId deviceId in Devices)
            {
                if (deviceId.VidPidSerialStringCompare(StringToCompare))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Constructor for simple VidPid pair
        /// </summary>
        public DeviceSearchId(string Vid, string Pid)
        {
            this._Vid = Vid;
            this._Pid = Pid;
        }

        /// <summary>
        /// Constructor expects data to have pre-validated
        /// </summary>
        public DeviceSearchId(string VID, string ManufactDesc, string PID, string DeviceDesc, string SerialNumber)
        {
            this._Vid = VID;
            this._ManufactDesc = ManufactDesc;
            this._Pid = PID;
            this._DeviceDesc = DeviceDesc;
            this._SerialNum = SerialNumber;
        }

        internal string GetVid { get { return this._Vid; } }
        internal string GetPid { get { return this._Pid; } }
        internal string GetSerialNumber { get { return this._SerialNum; } }
        internal string GetMfgDesc { get { return this._ManufactDesc; } }
        internal string GetDeviceDesc { get { return this._DeviceDesc; } }

        /// <summary>
        /// Tries to match the string given with the set of data passed in the constructor.
        /// </summary>
        private bool VidPidSerialStringCompare(string StringToCompare)
        {
            Boolean retVal = true;
            // A substring match, so a shorter VID can also match inside a longer one.
            if (!StringToCompare.ToUpperInvariant().Contains("VID_" + this._Vid.ToUpperInvariant()))
            {
                retVal = false;
            }

            if (this._Pid != null)
            {
                if (!StringToCompare.ToUpperInvariant().Contains("PID_" + this._Pid.ToUpperInvariant()))
                {
                    retVal = false;
                }
            }

            if (this._SerialNum != null)
            {
                if (!StringToCompare.ToUpperInvariant().Contains(this._SerialNum.ToUpperInvariant()))
                {
                    retVal = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Outputs VID PID as string
        /// </summary>
        public override string ToString()
        {
            String output = "DeviceSearchId: ";

            if(this._Vid == null)
            {
                output += "Empty";
                return output;
            }

            output += "VID=" + this._Vid;

            if (this._Pid == null)
            {
                output += ", PID=n/a";
            }
            else
            {
                output += ", PID=" + this._Pid;
            }

            return output;
        }
    }

}
