/*
 * Holds what is known about one USB device, together with static steps that act on lists of such
 * records during detection. SetInstallState maps the setup install state onto DeviceState,
 * FilterByRequiredDescriptions removes entries whose descriptions do not match, StoreDevicePath
 * ties an interface path to its entry and sets the type, and SetFtdiCustomInfo matches FTDI
 * serials. SetFtdiCustomInfo only acts on entries that SetInstallState marked InstallStateOk, and
 * it compares against SerialNumber, which comes from DevicePath, so both of those steps have to
 * run first. Vid, Pid and SerialNumber are parsed from the instance id and the path each time they
 * are read.
 */
using IxriLix.Support;
using ZenteVel.Versioning;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxriLix.Device
{
    /// <summary>
    /// Device information
    /// </summary>
    public class sDeviceInfo
    {
        /// <summary>
        /// SetInstallState sets the install states, SetFtdiCustomInfo sets Detected or
        /// FtdiDriverNotWorking, and ReadyCom sets FileOpenFail or Detected.
        /// </summary>
        public enum DeviceStateEnum
        {
            /// <summary>
            /// DetectorStart not detected yet.
            /// </summary>
            NotInit,

            DriverNotInstalled,

            DriverInstalling,

            FailedInstall,

            NeedsReinstall,

            InstallStateOk,

            NoDevicePath,

            /// <summary>
            /// VID / PID of device is same as FTDI
            /// Sure that there is node match from FTDI API server.
            /// </summary>
            PossibleFTDI,

            /// <summary>
            /// Device information from device setup and driver are not equal.
            /// Example - Could not get the device information from driver.
            /// </summary>
            FtdiDriverNotWorking,

            /// <summary>
            /// File open failure.
            /// </summary>
            FileOpenFail,

            /// <summary>
            /// BBox Detected. Can hit endpoint.
            /// </summary>
            Detected,

            /// <summary>
            /// 1. Device opend.
            /// 2. Device not detected
            /// </summary>
            NoComms,

            /// <summary>
            /// Device opend.
            /// Device detected.
            /// Ready
            /// </summary>
            Ready,

            /// <summary>
            /// BBox has been removed in runtime.
            /// </summary>
            Removed,

        }

        /// <summary>
        /// Set only by StoreDevicePath, and only from the interface GUID the path was found under.
        /// </summary>
        public enum DeviceTypeEnum
        {
            Unknown,
            FTDI_GSC400,
            HID,
            DFU
        }

        #region Member Variables

        private int _DeviceId;
        private DeviceTypeEnum _DeviceType = DeviceTypeEnum.Unknown;
        private DeviceStateEnum _DeviceState = DeviceStateEnum.NotInit;
        private string _DeviceInstanceId;
        private string _ManufactDesc;
        private string _RequiredMfgDesc;
        private string _DeviceDesc;
        private string _RequiredDeviceDesc;
        private SetupApi.DEVICE_INSTALL_STATE _InstallState;
        private string _Location;
        private string _DevicePath;

        private string _DeviceSpecificInfo;

        private FwVersion _DeviceFirmwareVersion;
        private string _DeviceHardwareVersion;
        private string _DeviceSerialNumber;

        private FwVersion _HidFirmwareVersion;
        /// <summary>
        /// Stays 0 until set from outside this class.
        /// </summary>
        private int _HidSerialNumber;
        #endregion

        #region Function

        /// <summary>
        /// Every entry is overwritten, so an install state other than the three listed, for example
        /// one still being set up, becomes FailedInstall.
        /// </summary>
        internal static void SetInstallState(List<sDeviceInfo> DeviceInfoList)
        {
            foreach (var i in DeviceInfoList)
            {
                switch (i.InstallState)
                {
                    case SetupApi.DEVICE_INSTALL_STATE.InstallStateFinishInstall:
                        {
                            i.DeviceState = DeviceStateEnum.DriverInstalling;
                        }
                        break;

                    case SetupApi.DEVICE_INSTALL_STATE.InstallStateInstalled:
                        {
                            i.DeviceState = DeviceStateEnum.InstallStateOk;                            
                        }
                        break;

                    case SetupApi.DEVICE_INSTALL_STATE.InstallStateNeedsReinstall:
                        {
                            i.DeviceState = DeviceStateEnum.NeedsReinstall;
                        }
                        break;

                    default:
                        {
                            i.DeviceState = DeviceStateEnum.FailedInstall;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Matches are collected first and removed afterwards, because removing from a List inside
        /// its own foreach throws InvalidOperationException. A null required description disables
        /// that check, and the comparison is ordinal and case-sensitive.
        /// </summary>
        internal static void FilterByRequiredDescriptions(List<sDeviceInfo> DeviceInfoList)
        {
            List<sDeviceInfo> removal = new List<sDeviceInfo>();

            foreach (var i in DeviceInfoList)
            {
                if (i.RequriedMfgDesc != null && i.ManufactDesc != i.RequriedMfgDesc)
                {
                    removal.Add(i);
                    continue;
                }

                if (i.RequiredDeviceDesc != null && i.DeviceDesc != i.RequiredDeviceDesc)
                {
                    removal.Add(i);
                }
            }

            foreach (var i in removal)
            {
                DeviceInfoList.Remove(i);
            }
        }

        /// <summary>
        /// Example: instance id USB\VID_1234&amp;PID_5678\ABC becomes
        /// usb#vid_1234&amp;pid_5678#abc, which must appear in the path. Contains is
        /// case-sensitive, so only a lowercase path matches. Only the first matching entry is
        /// updated, and false means no entry matched.
        /// </summary>
        internal static bool StoreDevicePath(List<sDeviceInfo> DeviceInfoList, string DevicePath, Guid InterfaceGuid)
        {
            foreach (var i in DeviceInfoList)
            {
                string instance = i.DeviceInstanceId.ToLowerInvariant().Replace("\\", "#");

                if (DevicePath.Contains(instance))
                {
                    i.DevicePath = DevicePath;

                    // Any GUID other than the HID and FTDI D2XX interfaces is classed as DFU.
                    if (InterfaceGuid == DeviceInterfaceGuids.Hid)
                    {
                        i.DeviceType = DeviceTypeEnum.HID;
                    }
                    else if (InterfaceGuid == DeviceInterfaceGuids.FtdiD2xx)
                    {
                        i.DeviceType = DeviceTypeEnum.FTDI_GSC400;
                    }
                    else
                    {
                        i.DeviceType = DeviceTypeEnum.DFU;
                    }

                    return true;
                }


            }
            return false;
        }

        /// <summary>
        /// A null SerialNumbers array, which the FTDI query passes when it fails or finds no
        /// devices, marks every InstallStateOk entry FtdiDriverNotWorking. Otherwise a
        /// case-insensitive serial match sets Detected and stores the serial; null array slots,
        /// left for empty FTDI serials, never match. Entries in any other state are left unchanged.
        /// </summary>
        internal static void SetFtdiCustomInfo(List<sDeviceInfo> DeviceInfoList, string[] SerialNumbers)
        {
            foreach (var i in DeviceInfoList)
            {
                bool deviceFound = false;
                
                if (i.DeviceState == DeviceStateEnum.InstallStateOk)
                {
                    if (SerialNumbers == null)
                    {
                        i.DeviceState = DeviceStateEnum.FtdiDriverNotWorking;
                    }
                    else
                    {
                        foreach (string sn in SerialNumbers)
                        {
                            if (sn != null && sn.Equals(i.SerialNumber, StringComparison.OrdinalIgnoreCase))
                            {
                                i.DeviceSpecificInfo = sn;
                                i.DeviceState = DeviceStateEnum.Detected;
                                deviceFound = true;
                                break;
                            }
                        }

                        if (!deviceFound)
                        {
                            i.DeviceState = DeviceStateEnum.FtdiDriverNotWorking;
                        }

                    }
                }
            }
        }

        #endregion

        #region Prop

        public int DeviceId
        {
            get { return _DeviceId; }
            set { _DeviceId = value; }
        }

        public DeviceStateEnum DeviceState
        {
            get { return _DeviceState; }
            set { _DeviceState = value; }
        }

        /// <summary>
        /// Example: for USB\VID_1234&amp;PID_5678\ABC, the 4 characters from index 8 are "1234",
        /// which gives 0x1234 = 4660. Without an instance id the value comes from the path, where
        /// \\?\hid#vid_1234&amp;pid_5678#... puts the VID at index 12. With neither set, reading
        /// this throws.
        /// </summary>
        public int Vid
        {
            get
            {
                if (DeviceInstanceId != null)
                {
                    return Convert.ToInt32(DeviceInstanceId.Substring(8, 4), 16);
                }
                else 
                {
                    return Convert.ToInt32(DevicePath.Substring(12, 4), 16);
                }
            }
        }

        /// <summary>
        /// Same layouts as Vid: index 17 of the instance id, or index 21 of the path, reads "5678"
        /// for the examples above.
        /// </summary>
        public int Pid
        {
            get
            {
                if(DeviceInstanceId != null)
                {
                    return Convert.ToInt32(DeviceInstanceId.Substring(17, 4), 16);
                }
                else
                {
                    return Convert.ToInt32(DevicePath.Substring(21, 4), 16);
                }
            }
        }

        public string DeviceInstanceId
        {
            get { return _DeviceInstanceId; }
            set { _DeviceInstanceId = value; }
        }

        public string ManufactDesc
        {
            get { return _ManufactDesc; }
            set { _ManufactDesc = value; }
        }

        public string RequriedMfgDesc
        {
            get { return _RequiredMfgDesc; }
            set { _RequiredMfgDesc = value; }
        }

        public string DeviceDesc
        {
            get { return _DeviceDesc; }
            set { _DeviceDesc = value; }
        }

        public string RequiredDeviceDesc
        {
            get
            {
                return _RequiredDeviceDesc;
            }
            set
            {
                _RequiredDeviceDesc = value;
            }
        }

        /// <summary>
        /// Only code inside this assembly sets it; SetInstallState reads it to choose DeviceState.
        /// </summary>
        public SetupApi.DEVICE_INSTALL_STATE InstallState
        {
            get { return _InstallState; }

            internal set { _InstallState = value; }
        }

        public string Location
        {
            get { return _Location; }

            internal set { _Location = value; }
        }

        /// <summary>
        /// Set by StoreDevicePath; SerialNumber, IsDevicePathOwner and ReadyCom's buffer Init all
        /// read it.
        /// </summary>
        internal string DevicePath
        {
            get { return _DevicePath; }
            set { _DevicePath = value; }
        }

        public DeviceTypeEnum DeviceType
        {
            get { return _DeviceType; }
            set { _DeviceType = value; }
        }

        public string SerialNumber
        {
            get
            {
                if(DevicePath == null)
                {
                    return null;
                }
                return DevicePath.Split('#')[2];
            }
        }


        public string DeviceSpecificInfo
        {
            get { return _DeviceSpecificInfo; }

            set { _DeviceSpecificInfo = value; }
        }

        // Variables that should be read out after the connection with the GSC is established
        public FwVersion DeviceFirmwareVersion
        {
            get { return _DeviceFirmwareVersion; }
            set { _DeviceFirmwareVersion = value; }
        }

        /// <summary>
        /// TgProIdData writes this only when the parsed hardware version is valid.
        /// </summary>
        public string DeviceHardwareVersion
        {
            get { return _DeviceHardwareVersion; }
            set { _DeviceHardwareVersion = value; }
        }

        /// <summary>
        /// Stored as decimal text; TgProIdData writes it only for a positive serial value.
        /// </summary>
        public string DeviceSerialNumber
        {
            get { return _DeviceSerialNumber; }
            set { _DeviceSerialNumber = value; }
        }

        // Variables that should be read out after we have a hid connection with the GSC
        public FwVersion HidFirmwareVersion
        {
            get { return _HidFirmwareVersion; }
            set { _HidFirmwareVersion = value; }
        }

        public int HidSerialNumber
        {
            get { return _HidSerialNumber; }
            set { _HidSerialNumber = value; }
        }

        #endregion
    }
}
