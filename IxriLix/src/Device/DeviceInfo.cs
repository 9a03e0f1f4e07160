/*
 * Enumerates present Windows devices through SetupAPI and turns the matches into sDeviceInfo
 * entries. GetListOfDevicePaths walks the interfaces of one interface GUID, reads each interface's
 * path and keeps those that DeviceSearchId.Contains accepts. AddDevicePath and CreateDevicePath
 * each feed that path list into an sDeviceInfo list, in different ways. GetUsbDeviceInfo instead
 * walks a setup class, matches each device on its instance ID and reads registry properties
 * through GetDeviceInfo. Each device info set opened here is destroyed in a finally block, so the
 * set does not outlive the call. GetClassGUIDs maps a setup class name to its GUIDs and grows its
 * array when there is more than one.
 */
using Microsoft.Win32.SafeHandles;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Logging;
using IxriLix.Support;
using ZenteVel.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;


namespace IxriLix.Device
{
   public static class DeviceInfo
   {
      /// <summary>
      /// Win32 error code for a supplied array that is too small; GetClassGUIDs treats it as a
      /// request to retry with a larger array.
      /// </summary>
      const Int32  ERROR_INSUFFICIENT_BUFFER = 122; 
      #region  "Constants"
      /// <summary>
      /// Byte size of the registry property buffer and character capacity of the instance ID
      /// buffer; a property larger than this makes SetupDiGetDeviceRegistryProperty fail, and
      /// GetDeviceInfo then returns null.
      /// </summary>
      const Int32 BUFFER_SIZE = 500;               
      const Int32 REG_SZ = 1;
      const Int32 REG_DWORD = 4;
      #endregion

      /// <summary>
      /// Adds only the paths that sDeviceInfo.StoreDevicePath accepts and returns how many it
      /// accepted, which can be fewer than the paths found.
      /// </summary>
      internal static Int32 AddDevicePath(List<sDeviceInfo> DeviceInfoList, List<DeviceSearchId> Devices, Guid DeviceInterfaceGuid)
      {
         Int32 Ret = 0;
         
         foreach (String Dev in GetListOfDevicePaths(Devices, DeviceInterfaceGuid))
         {
            if (sDeviceInfo.StoreDevicePath(DeviceInfoList, Dev, DeviceInterfaceGuid)) Ret++;
         }
         return Ret;
      }
      
      /// <summary>
      /// Unlike AddDevicePath, appends a new entry for every matching path without checking the
      /// list, and returns the number of paths found.
      /// </summary>
      internal static Int32 CreateDevicePath(List<sDeviceInfo> InfoList, List<DeviceSearchId> Devices, Guid DeviceInterfaceGuid)
      {
         var paths = GetListOfDevicePaths(Devices, DeviceInterfaceGuid);
         CreateSDeviceInfoFromDevicePath(InfoList, paths, DeviceInterfaceGuid);
         return paths.Count;
      }

      internal static void GetUsbDeviceInfo(List<sDeviceInfo> InfoList, List<DeviceSearchId> Devices, Guid SetupClassGuid)
      {
         IntPtr deviceInfoSet = new IntPtr(); 
         SetupApi.SP_DEVINFO_DATA devInfoData;  
         Int32 memberIndex = 0;
         try
         {
            
            // DIGCF_PRESENT limits the set to devices currently attached; SetupClassGuid here is a
            // setup class, not an interface GUID.
            deviceInfoSet = SetupApi.SetupDiGetClassDevs(ref SetupClassGuid, (IntPtr)0, (IntPtr)0, (UInt32)(SetupApi.DiGetClassFlags.DIGCF_PRESENT));
            devInfoData = new SetupApi.SP_DEVINFO_DATA();
            // SetupAPI checks cbSize, so it must hold the structure size before the first
            // enumeration call.
            devInfoData.cbSize = (UInt32)Marshal.SizeOf<SetupApi.SP_DEVINFO_DATA>(devInfoData);
             
            // memberIndex is post-incremented so each call asks for the next index; enumeration stops
            // when SetupDiEnumDeviceInfo returns anything but 1.
            while (SetupApi.SetupDiEnumDeviceInfo(deviceInfoSet, memberIndex++, ref devInfoData) == 1)
            {
               String InstanceId = GetDeviceInstanceId(ref deviceInfoSet, ref devInfoData);
               // Devices are matched on the instance ID here, not on an interface path as in
               // GetListOfDevicePaths.
               if (DeviceSearchId.Contains(Devices, InstanceId))
               {
                  sDeviceInfo Ddi = new sDeviceInfo();
                  Ddi.DeviceInstanceId = InstanceId;
                  Ddi.ManufactDesc = GetDeviceInfo(ref deviceInfoSet, ref devInfoData, SetupApi.SPDRP.MFG);
                  Ddi.DeviceDesc = GetDeviceInfo(ref deviceInfoSet, ref devInfoData, SetupApi.SPDRP.DEVICEDESC);
                  // GetDeviceInfo returns a REG_DWORD as decimal text, so the install state is
                  // parsed back to a number; a null result converts to 0.
                  Ddi.InstallState = (SetupApi.DEVICE_INSTALL_STATE)Convert.ToUInt16(GetDeviceInfo(ref deviceInfoSet, ref devInfoData, SetupApi.SPDRP.SPDRP_INSTALL_STATE));
                  Ddi.Location = GetDeviceInfo(ref deviceInfoSet, ref devInfoData, SetupApi.SPDRP.SPDRP_LOCATION_INFORMATION);
                  InfoList.Add(Ddi);
               }
            }
         }
         finally
         {
            SetupApi.SetupDiDestroyDeviceInfoList(deviceInfoSet);     // clean up
         }
      }

      /// <summary>
      /// The device type depends only on the interface GUID: the Hid GUID gives HID, and any other
      /// GUID gives FTDI_GSC400.
      /// </summary>
      private static void CreateSDeviceInfoFromDevicePath(List<sDeviceInfo> InfoList, List<String> DevicePathList, Guid DeviceInterfaceGuid)
      {
         foreach (String DevicePath in DevicePathList)
         {
            sDeviceInfo NewDeviceInfo = new sDeviceInfo();
            NewDeviceInfo.DevicePath = DevicePath;
            if(DeviceInterfaceGuid == DeviceInterfaceGuids.Hid) NewDeviceInfo.DeviceType =  sDeviceInfo.DeviceTypeEnum.HID;
            else NewDeviceInfo.DeviceType = sDeviceInfo.DeviceTypeEnum.FTDI_GSC400;
            InfoList.Add(NewDeviceInfo);
         }
      }
      
      private static List<String> GetListOfDevicePaths(List<DeviceSearchId> Devices, Guid DeviceInterfaceGuid)
      {
         List<String> DevPaths = new List<string>(1);
         var ClassGuid = Guid.Empty;
         IntPtr DeviceInfoSet = new IntPtr();
         SetupApi.SP_DEVICE_INTERFACE_DATA deviceInterfaceData;
         Int32 MemberIndex = 0;
         Int32 requiredSize = 0;
         IntPtr detailDataBuffer = IntPtr.Zero;

         try
         {
             // DIGCF_DEVICEINTERFACE makes the GUID an interface class, so the loop below
             // enumerates interfaces rather than devices.
             DeviceInfoSet = SetupApi.SetupDiGetClassDevs(ref DeviceInterfaceGuid, IntPtr.Zero, IntPtr.Zero,
                        (UInt32)(SetupApi.DiGetClassFlags.DIGCF_PRESENT | SetupApi.DiGetClassFlags.DIGCF_DEVICEINTERFACE));

            deviceInterfaceData = new SetupApi.SP_DEVICE_INTERFACE_DATA();
            deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);
            while (SetupApi.SetupDiEnumDeviceInterfaces(DeviceInfoSet, IntPtr.Zero, ref DeviceInterfaceGuid, MemberIndex, ref deviceInterfaceData))
            {

               // This first call passes no buffer, so only requiredSize is filled in; its failure
               // is expected and ignored.
               SetupApi.SetupDiGetDeviceInterfaceDetail(DeviceInfoSet, ref deviceInterfaceData, IntPtr.Zero, 0, ref requiredSize, IntPtr.Zero);
               detailDataBuffer = Marshal.AllocHGlobal(requiredSize);
               // Sets cbSize of SP_DEVICE_INTERFACE_DETAIL_DATA, which must be the size of the
               // structure's fixed part rather than the buffer size: 4 plus one character on
               // 32-bit, and 8 on 64-bit because of alignment.
               Marshal.WriteInt32(detailDataBuffer, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8);
               SetupApi.SetupDiGetDeviceInterfaceDetail(DeviceInfoSet, ref deviceInterfaceData, detailDataBuffer, requiredSize, ref requiredSize, IntPtr.Zero);
               // The device path string begins right after the 4-byte cbSize field.
               var devicePath = Marshal.PtrToStringAuto(new IntPtr(detailDataBuffer.ToInt64() + 4));
               // The buffer is freed on each pass, before the next allocation.
               Marshal.FreeHGlobal(detailDataBuffer);
               if (DeviceSearchId.Contains(Devices, devicePath))
               {
                  DevPaths.Add(devicePath);
               }
               MemberIndex++;
            }
            return DevPaths;
         }
         finally
         {
            SetupApi.SetupDiDestroyDeviceInfoList(DeviceInfoSet);
         }
      }

      private static String GetDeviceInstanceId(ref IntPtr DeviceInfoSet, ref SetupApi.SP_DEVINFO_DATA DevInfoData)
      {
         Int32 BuffSize = BUFFER_SIZE;
         Int32 ReqSize = 0;
         var strb = new StringBuilder(BuffSize); 
         // The return value and ReqSize are not checked; on failure, whatever text the builder
         // holds is returned.
         SetupApi.SetupDiGetDeviceInstanceId(DeviceInfoSet, ref DevInfoData, strb, BuffSize, ref ReqSize);
         return strb.ToString();
      }

      
      private static String GetDeviceInfo(ref IntPtr DeviceInfoSet, ref SetupApi.SP_DEVINFO_DATA DevInfo, SetupApi.SPDRP RequiredInfo)
      {
         IntPtr Buffer = new IntPtr();
         try
         {
            Buffer = Marshal.AllocHGlobal(BUFFER_SIZE);
            UInt32 RequiredSize;
            UInt32 Reg;
            // Returns null when the property is missing, does not fit in BUFFER_SIZE bytes, or has
            // a registry type other than REG_SZ or REG_DWORD.
            if (SetupApi.SetupDiGetDeviceRegistryProperty(DeviceInfoSet, ref DevInfo, Convert.ToUInt32(RequiredInfo), out Reg, Buffer, (UInt32)BUFFER_SIZE, out RequiredSize))
            {
               switch (Reg)
               {
                  case REG_SZ :       //*a String is being returned. Convert it to unicode
                     var Str = new StringBuilder(BUFFER_SIZE);
                     Str.Append(Marshal.PtrToStringAuto(Buffer));
                     return Str.ToString();
                     
                  case REG_DWORD:    // *an Int32 is being returned. Convert it to Int32 from the buffer
                     return Marshal.ReadInt32(Buffer).ToString();
               }
            }
            return null;
         }
         finally
         {
            Marshal.FreeHGlobal(Buffer);
         }
      }

      internal static Guid[] GetClassGUIDs(String className)
      {
         UInt32 reqSize = 0;
         var allClassGuids = new Guid[1];
         // The first call offers a one-element array; when the name maps to more GUIDs, it fails
         // with ERROR_INSUFFICIENT_BUFFER and reports the count in reqSize.
         var brtn = SetupApi.SetupDiClassGuidsFromName(className, ref allClassGuids[0], 1, out reqSize);
         var lastWin32Error = Marshal.GetLastWin32Error();
         if (brtn || (!brtn && lastWin32Error == ERROR_INSUFFICIENT_BUFFER))
         {
            // Example: three matching classes give reqSize 3, so a three-element array is
            // allocated and the call repeated. With a single match, the first array is returned as
            // is.
            if (reqSize > 1)
            {
               allClassGuids = new Guid[reqSize];
               SetupApi.SetupDiClassGuidsFromName(className, ref allClassGuids[0], reqSize, out reqSize);
            }
         }
         else
         {
            // The parameterless Win32Exception constructor picks up the last Win32 error itself.
            throw new Win32Exception();
         }
         return allClassGuids;
      }
   }
}
