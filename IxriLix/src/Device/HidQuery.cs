/*
 * Reads identity data from a HID device through the Windows HID API and stores it on an
 * sDeviceInfo. GetHidInfoFromDriver opens the device path once and queries the serial number,
 * version, manufacturer string and product string, in that order, on the same handle. It stops at
 * the first failure. It returns true on failure and false only when all four reads succeed; values
 * read before a failure stay on DeviceInfo. The using block disposes the handle on every path.
 */
using Microsoft.Win32.SafeHandles;
using IxriLix.Main.Logging;
using IxriLix.Support;
using ZenteVel.Logging;
using ZenteVel.Versioning;
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace IxriLix.Device
{
   internal static class HidQuery
   {
      internal static Boolean GetHidInfoFromDriver(sDeviceInfo DeviceInfo)
      {
         using (SafeFileHandle hFile = OpenHidForInfo(DeviceInfo.DevicePath))
         {
            if (hFile.IsInvalid)
            {
               var H = Marshal.GetLastWin32Error();
               RcDLog.Logger.LogEvent(LogEventType.Error, "HidQuery>GetHidInfo: Invalid handle. Win32: " + H.ToString());
               // A path that cannot be opened counts as failure (true), with nothing stored.
               return true;
            }
            Int32 SNum = -1;
            SNum = GetSerialNumber(hFile);
            // -1 means the HID call failed; a serial that is not an integer comes back as 0 and is
            // stored.
            if (SNum == -1)
            {
               RcDLog.Logger.LogEvent(LogEventType.Warning, "HidQuery>GetHidInfo: Error getting serial number.");
               return true;
            }
            DeviceInfo.HidSerialNumber = SNum;
            RcDLog.Logger.LogEvent(LogEventType.Information, "HidQuery>GetHidInfo: Serial# " +  DeviceInfo.HidSerialNumber.ToString());

            FwVersion FwVer = GetVersionNumber(hFile);
            if (FwVer == null)
            {
               RcDLog.Logger.LogEvent(LogEventType.Warning, "HidQuery>GetHidInfo: Error getting version.");
               return true;
            }
            DeviceInfo.HidFirmwareVersion = FwVer;
            RcDLog.Logger.LogEvent(LogEventType.Information, "HidQuery>GetHidInfo: F/W Ver.: " + DeviceInfo.HidFirmwareVersion?.ToString());

            String SVendor = "";
            SVendor = GetManString(hFile);
            if (SVendor == null)
            {
               RcDLog.Logger.LogEvent(LogEventType.Warning, "HidQuery>GetHidInfo: Error getting vender string.");
               return true;
            }
            DeviceInfo.ManufactDesc = SVendor;
            RcDLog.Logger.LogEvent(LogEventType.Information, "HidQuery>GetHidInfo: Vender. String: " + DeviceInfo.ManufactDesc);

            String SProd = "";
            SProd = GetProdString(hFile);
            if (SProd == null)
            {
               RcDLog.Logger.LogEvent(LogEventType.Warning, "HidQuery>GetHidInfo: Error getting product string.");
               return true;
            }
            DeviceInfo.DeviceDesc = SProd;
            RcDLog.Logger.LogEvent(LogEventType.Information, "HidQuery>GetHidInfo: Product. String: " + DeviceInfo.DeviceDesc);
         }
         return false;
      }


      private static SafeFileHandle OpenHidForInfo(String DevicePath)
      {
         // Desired access 0 opens the device for attribute and string queries only, without read
         // or write access, and the share flags allow other handles to the device to coexist.
         return Kernal32.CreateFile(DevicePath, 0, Kernal32.FILE_SHARE_READ | Kernal32.FILE_SHARE_WRITE, IntPtr.Zero,
            Kernal32.OPEN_EXISTING, 0, IntPtr.Zero);
      }

        private static FwVersion GetVersionNumber(SafeFileHandle hFile)
        {
            Hid.HIDD_ATTRIBUTES HidAttributes = new Hid.HIDD_ATTRIBUTES();
             HidAttributes.Size = (UInt32)Marshal.SizeOf<Hid.HIDD_ATTRIBUTES>(HidAttributes);
            // Size must be set before HidD_GetAttributes is called.
            if (!Hid.HidD_GetAttributes(hFile, ref HidAttributes)) return null;
            UInt16 num = HidAttributes.VersionNumber;
            // VersionNumber is read as BCD: 0x0112 splits into high byte 0x01, giving 1, and low
            // byte 0x12, giving 12, so the result is FwVersion(1, 12).
            return new FwVersion(
                BcdToByte((byte)(num / 0x100)),
                BcdToByte((byte)(num % 0x100))
                );
        }

        private static byte BcdToByte(byte Bcd)
        {
            // Example: 0x25 gives 2 * 10 + 5 = 25.
            return (byte)(Bcd / 16 * 10 + Bcd % 16);
        }

        private static String GetManString(SafeFileHandle hFile)
      {
         // 254 bytes hold up to 127 UTF-16 characters; the unused zero tail is trimmed after
         // decoding.
         var buff = new byte[254];
         if (!Hid.HidD_GetManufacturerString(hFile, buff, buff.Length)) return null;
         return Encoding.Unicode.GetString(buff).TrimEnd(("\0").ToCharArray());
      }

      private static String GetProdString(SafeFileHandle hFile)
      {
         byte[] buff = new byte[254];
         if (!Hid.HidD_GetProductString(hFile, buff, buff.Length)) return null;
         return Encoding.Unicode.GetString(buff).TrimEnd(("\0").ToCharArray());
      }

      private static Int32 GetSerialNumber(SafeFileHandle hFile)
      {
         var buff = new byte[254];
         if (!Hid.HidD_GetSerialNumberString(hFile, buff, buff.Length)) return -1;
         String SerialNum = Encoding.Unicode.GetString(buff).TrimEnd(("\0").ToCharArray());

         Int32 S;
         // A serial string that does not parse as a 32-bit integer returns 0 rather than -1, so
         // the caller treats it as read successfully.
         if (Int32.TryParse(SerialNum, out S))
         {
            return S;
         }
         RcDLog.Logger.LogEvent(LogEventType.Warning, "HidQuery>GetSerialNumber: Serial number {0} is not an integer.", SerialNum);
         return 0;
      }
   }
}
