using System.Collections.Generic;
using FTD2XX_NET;
using IxriLix.Support;

namespace IxriLix.Device.FtdiUsb
{
    internal static class FtdiD2xxQuery
    {
        /// <summary>
        /// Checks a single device through the same path used for a list.
        /// </summary>
        internal static void Info(sDeviceInfo Di)
        {
            Info(new List<sDeviceInfo>() { Di });
        }

        internal static void Info(List<sDeviceInfo> DeviceInfoList)
        {
            uint noOfDevices = 0;
            FTDI.FT_STATUS status = FTDI.FT_STATUS.FT_OK;
            string[] serialNumbers = null;

            FTDI ftdiDevice = new FTDI();

            // Determine the number of FTDI devices connected to the machine
            status = ftdiDevice.GetNumberOfDevices(ref noOfDevices);

            // Check status
            if (status != FTDI.FT_STATUS.FT_OK)
            {
                // Each failed query passes a null list, so every installed device is marked
                // FtdiDriverNotWorking instead of being left in InstallStateOk.
                sDeviceInfo.SetFtdiCustomInfo(DeviceInfoList, serialNumbers);
                return;
            }

            // If no devices available, return
            if (noOfDevices == 0)
            {
                sDeviceInfo.SetFtdiCustomInfo(DeviceInfoList, serialNumbers);
                return;
            }

            FTDI.FT_DEVICE_INFO_NODE[] deviceInfoNodeList = new FTDI.FT_DEVICE_INFO_NODE[noOfDevices];

            // Get identifying information about FTDI devices connected to the computer.
            // The GetDeviceList function requests the information for all of the devices 
            // that FTDI devices that are connected to the machine
            try
            {
                // The exception is caught so a driver failure is handled like a bad status.
                status = ftdiDevice.GetDeviceList(deviceInfoNodeList);
            }
            catch
            {
                sDeviceInfo.SetFtdiCustomInfo(DeviceInfoList, serialNumbers);
                return;
            }

            // Check status
            if (status != FTDI.FT_STATUS.FT_OK)
            {
                sDeviceInfo.SetFtdiCustomInfo(DeviceInfoList, serialNumbers);
                return;
            }

            // Assigning member variable.
            serialNumbers = new string[noOfDevices];

            for (int i = 0; i < noOfDevices; i++)
            {
                // Entries with an empty serial number stay null in the array, and
                // SetFtdiCustomInfo skips them.
                if (deviceInfoNodeList[i].SerialNumber != "")
                {
                    serialNumbers[i] = deviceInfoNodeList[i].SerialNumber;
                }
            }
            sDeviceInfo.SetFtdiCustomInfo(DeviceInfoList, serialNumbers);
        }
    }
}
