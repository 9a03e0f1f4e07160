/*
 * Backs a firmware-programming dialog as one shared view model: the user picks a .dfu file, the
 * file is checked against the single checked device, and the OK trigger starts a DFU programming
 * task. Device check and update events, file picks and task completion all call UpdateCanProgram,
 * which runs ValidateFile and then raises change notifications for the bound display properties.
 * ValidateFile sets _IsDfuFileValid and _DeviceConversion, which FileValidMsg and the OkIsChecked
 * setter then read. _ProgrammingInProgress is set when a task starts and cleared in
 * TaskGroup_Finished, so OK stays disabled in between.
 */
using EvlaLinConfigurator.GUI.ViewModels.Common;
using EvlaLinConfigurator.GUI.ViewModels.TaskGroupGui;
using EvlaLinConfigurator.Library;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.DFU;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.Package.Device;
using ZenteVel.Package.Manifest;
using ZenteVel.Versioning;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;

namespace EvlaLinConfigurator.GUI.Manager
{
   /// <summary>
   /// The bool properties whose getter returns false act as triggers: bindings set them, and the
   /// setter does the work.
   /// </summary>
   internal class ProgramMenu : ViewBase
   {
      /// <summary>
      /// Holds the one instance; the handlers registered in Init are bound to it, so Create must
      /// assign it before calling Init.
      /// </summary>
      private static ProgramMenu _Singleton;

      /// <summary>
      /// Builds the instance and subscribes it to device view events on the first call only; later
      /// calls return the same instance without subscribing again, so no handler is added twice.
      /// </summary>
      internal static ProgramMenu Create()
      {
         if (_Singleton == null)
         {
            _Singleton = new ProgramMenu();

            Init();
         }

         return _Singleton;
      }

      private static void Init()
      {
         GuiMng.Get.DeviceViews.Checked += 
            new EventHandler( _Singleton.DeviceView_Checked );
         GuiMng.Get.DeviceViews.Update += 
            new DeviceView.DeviceViewUpdateHandler( _Singleton.DeviceView_Update );
      }

      /// <summary>
      /// Shows the message that explains why programming is disabled when more than one device is
      /// checked; with zero or one checked it is collapsed, so two checked devices give Visible.
      /// </summary>
      public Visibility ProgDisableMsgVisibility
      {
         get 
         {
            if (GuiMng.Get.DeviceViews.GetNumOfCheckedDevices() > 1)
            {
               return Visibility.Visible;
            }
            else
            {
               return Visibility.Collapsed;
            }
         }
      }

      /// <summary>
      /// Always the opposite of ProgDisableMsgVisibility, so exactly one of the two elements is
      /// shown.
      /// </summary>
      public Visibility NotProgDisableMsgVisibility
      {
         get 
         {
            if (ProgDisableMsgVisibility == Visibility.Visible)
            {
               return Visibility.Collapsed;
            }
            else
            {
               return Visibility.Visible;
            }
         }
      }

      /// <summary>
      /// Returns the flag cached by UpdateCanProgram rather than computing it, so it changes only
      /// after UpdateCanProgram runs and raises OkIsEnabled.
      /// </summary>
      public bool OkIsEnabled
      {
         get { return _CanProgram; }
      }

      /// <summary>
      /// Bound as a command trigger: the getter always returns false and the setter starts
      /// programming. It assumes _DfuImage is loaded and exactly one device is checked, which
      /// OkIsEnabled enforces through UpdateCanProgram.
      /// </summary>
      public bool OkIsChecked
      {
         get { return false; }
         set 
         {
            bool upgradeSupported = true;
            // Finds the manifest device for the image's VID and PID, then the memory map version
            // that the image's firmware version maps to for that device.
            var deviceManifest = ConfigManifestMng.Get().GetDevice(
               _DfuImage.VID, _DfuImage.PID);
            var deviceMng = DeviceMng.Create(deviceManifest.Key);
            var memMapVersion = deviceMng.GetMemoryMapVersion(_DfuImage.Version);

            // The list stays null when no memory map version is known for the image's firmware
            // version, and that case is treated as unsupported below.
            List<ConfigManifestDef> deviceConfigs = null;
            if (memMapVersion != null)
            {
               deviceConfigs = ConfigManifestMng.Get().GetConfigs(
                  deviceMng.Key, memMapVersion);
            }

            // Firmware counts as unsupported when no configs are found or the first config's rank
            // is below 20; answering No returns without starting anything, and Yes continues with
            // upgradeSupported false, which is passed to the task.
            if (deviceConfigs == null || deviceConfigs[0].Rank < 20)
            {
               if (MessageBox.Show(
                  "EvlaLin doesn't support the selected firmware." +
                  System.Environment.NewLine + System.Environment.NewLine + 
                  "It is recommended that you go to www.ralsanix.com and download " +
                  "the latest EvlaLin version.  If you continue the device will " +
                  "not be recognized after upgrading the firmware." + 
                  System.Environment.NewLine + System.Environment.NewLine + 
                  "Do you wish to continue?",
                  "Warning: Configurator doesn't support the selected firmware.",
                  MessageBoxButton.YesNo, MessageBoxImage.Warning,
                  MessageBoxResult.No) == MessageBoxResult.No)
               {
                  return;
               }
               else
               {
                  upgradeSupported = false;
               }
            }

            // Stops before creating a task while any device is in DFU mode; the user must
            // disconnect it and press OK again.
            if (DfuUtil.NumOfDevicesInDfuMode() > 0)
            {
               MessageBox.Show(
                  "One or more devices are in DFU mode." +
                  "  Disconnect before continuing.",
                  "Error", MessageBoxButton.OK, MessageBoxImage.Hand);

               return;
            }

            // Takes the first checked device identity; OK is only enabled when exactly one device
            // is checked.
            var device = GuiMng.Get.DeviceViews.GetCheckedDeviceIdents()[0];
            var sourceDevice = DeviceEntity.GetDeviceEntity(device);

            // Records whether the device was Ready before programming; the value is passed on to
            // the task.
            var oldStatus = (sourceDevice.Status == DeviceStatus.Ready);
            DeviceIdent destinationDevice = null;

            // For a conversion the destination keeps the serial number but takes the new model key
            // from the manifest, and the prior Ready state is dropped when the device's memory map
            // differs from the target model's memory map key.
            if (_DeviceConversion)
            {
               if (sourceDevice.DeviceInfo.MemoryMap != deviceManifest.MemoryMapKey)
               {
                  oldStatus = false;
               }

               destinationDevice = new DeviceIdent(deviceManifest.Key, device.SerialNumber);
            }
            else
            {
               destinationDevice = device;
            }

            // The task receives the source identity and firmware version, the destination
            // identity, the loaded image, the status and support flags and a new
            // RebootDeviceInDfuView; TaskGroup_Finished runs when it ends.
            var task = ConfiguratorTasks.ProgramDfu(
               device, sourceDevice.FirmwareFwVersion, destinationDevice,
               _DfuImage, oldStatus, upgradeSupported, new RebootDeviceInDfuView());
            task.Finished += TaskGroup_Finished;
            task.Start();

            // Setting this flag before UpdateCanProgram disables OK until TaskGroup_Finished clears it,
            // which blocks a second start while the task runs.
            _ProgrammingInProgress = true;
            
            UpdateCanProgram();
         }
      }

      /// <summary>
      /// Cached result of UpdateCanProgram, read by OkIsEnabled.
      /// </summary>
      private bool _CanProgram;
      /// <summary>
      /// True from task start until TaskGroup_Finished.
      /// </summary>
      private bool _ProgrammingInProgress;
      private String _DfuFilePath;
      /// <summary>
      /// Parsed image of the chosen file, held in memory; null until a file has been loaded.
      /// </summary>
      private DfuFile _DfuImage;
      private bool _IsDfuFileValid;
      /// <summary>
      /// True when ValidateFile found that the image targets another model the checked device may
      /// be converted to.
      /// </summary>
      private bool _DeviceConversion;
      /// <summary>
      /// Re-entrancy guard for FileNamePicked, so a second set while a dialog is open is ignored.
      /// </summary>
      private bool _FileSelectionInProgress;

      public bool FileNamePicked
      {
         get { return false; }
         set
         {
            if (_FileSelectionInProgress)
            {
               return;
            }

            _FileSelectionInProgress = true;

            try
            {
               // The label for the all-files filter comes from the culture text table; the dialog
               // defaults to the .dfu extension.
               var allFilesText = CultureMng.Get().Factory().GetCulture().GetUserName(
                  "com.ralsanix.evlalin.shell.gui.FileFilterAllName");
               OpenFileDialog ofd = new OpenFileDialog(".dfu",
                  "Firmware File|*.dfu|" + allFilesText + "|*.*");
               // A null path means the dialog was cancelled; the previous file and image are kept,
               // but UpdateCanProgram still runs to refresh the UI state.
               string filePath = ofd.Open();

               if (filePath != null)
               {
                  // The path is stored and announced before the image loads, so UserFileName
                  // updates even if reading the file fails.
                  _DfuFilePath = filePath;
                  NotifyPropertyChanged("UserFileName");

                  // load DFU image
                  MemoryStream memStream = new MemoryStream();

                  // The whole file is copied into memory and the file handle is closed before
                  // DfuFile parses the stream.
                  using (FileStream file = File.OpenRead(_DfuFilePath))
                  {
                     file.CopyTo(memStream);
                  }

                  // The new image replaces the previous one, and Init runs on it before
                  // UpdateCanProgram validates it.
                  _DfuImage = new DfuFile(memStream);
                  _DfuImage.Init();
               }

               UpdateCanProgram();
            }
            finally
            {
               // The guard is cleared even if the read or the image load throws.
               _FileSelectionInProgress = false;
            }
         }
      }

      public String UserFileName
      {
         get { return _DfuFilePath; }
      }

      /// <summary>
      /// Text under the file field: null when no file has been chosen, otherwise a message built
      /// from the last ValidateFile result.
      /// </summary>
      public string FileValidMsg
      {
         get
         {
            if (_DfuFilePath == null)
            {
               return null;
            }

            if (_IsDfuFileValid)
            {
               // For a conversion the message names both models: the checked device's name comes
               // from its own culture, and the target's name from the culture of the manifest's
               // memory map key.
               if (!_DeviceConversion)
               {
                  return "File is valid.";
               }
               else
               {
                  if (GuiMng.Get.DeviceViews.GetCheckedDevices() != null)
                  {
                     var oldDevice = DeviceEntity.GetDeviceEntity(
                        GuiMng.Get.DeviceViews.GetCheckedDevices()[0]);
                     var oldDeviceText = oldDevice.Culture.GetUserName(
                        oldDevice.DeviceIdent.Key);

                     var deviceManifest = ConfigManifestMng.Get().GetDevice(
                        _DfuImage.VID, _DfuImage.PID);
                     var newDeviceText = CultureMng.Get().Factory().
                        GetCulture(deviceManifest.MemoryMapKey).GetUserName(deviceManifest.Key);

                     return String.Format(
                        CultureInfo.InvariantCulture,
                        "File is valid. The controller will be converted " +
                        "from a {0} to a {1}.", oldDeviceText, newDeviceText);
                  }
                  else
                  {
                     return null;
                  }
               }
            }
            else
            {
               // When validation failed but the image is a well-formed DFU file and the manifest
               // knows its model, the message names the mismatch, such as a file for one model
               // with another model checked; in every other case the generic invalid-file text is
               // returned.
               if (_DfuImage.IsDfuFileValid() && GuiMng.Get.DeviceViews.GetCheckedDevices() != null)
               {
                  var device = DeviceEntity.GetDeviceEntity(
                     GuiMng.Get.DeviceViews.GetCheckedDevices()[0]);
                  var checkedDeviceText = device.Culture.GetUserName(device.DeviceIdent.Key);

                  var deviceManifest = ConfigManifestMng.Get().GetDevice(
                     _DfuImage.VID, _DfuImage.PID);
                  if (deviceManifest != null)
                  {
                     var fileDeviceText = CultureMng.Get().Factory().
                        GetCulture(deviceManifest.MemoryMapKey).GetUserName(deviceManifest.Key);

                     return String.Format(
                        CultureInfo.InvariantCulture,
                        "This firmware file is for a {0} but the " +
                        "controller selected is a {1}.", fileDeviceText, checkedDeviceText);
                  }
               }

               return "File is not a valid .dfu file.  Select another file.";
            }
         }
      }

      /// <summary>
      /// Programming is allowed only with exactly one checked device, no running task, a loaded
      /// image and a passed validation. With two devices checked it is false without validating;
      /// with one checked and a valid image but a task running it is still false.
      /// </summary>
      private void UpdateCanProgram() 
      {
         if (GuiMng.Get.DeviceViews.GetNumOfCheckedDevices() != 1)
         {
            _CanProgram = false;
         }
         else
         {
            // Validation is redone on each call because its result depends on the checked device,
            // which can change between calls.
            ValidateFile();

            if (_ProgrammingInProgress || _DfuImage == null || !_IsDfuFileValid)
            {
               _CanProgram = false;
            }
            else
            {
               _CanProgram = true;
            }
         }

         // All four bound values depend on the checked devices and the file state, so each is
         // raised on every call, whatever changed.
         NotifyPropertyChanged("ProgDisableMsgVisibility");
         NotifyPropertyChanged("NotProgDisableMsgVisibility");
         NotifyPropertyChanged("OkIsEnabled");
         NotifyPropertyChanged("FileValidMsg");
      }

      /// <summary>
      /// Requires exactly one checked device; UpdateCanProgram only calls it in that case. It sets
      /// _IsDfuFileValid and, when the image belongs to another model that is allowed as a
      /// conversion target, _DeviceConversion.
      /// </summary>
      private void ValidateFile()
      {
         // Starts out invalid, so each early return leaves the file rejected.
         _IsDfuFileValid = false;

         if (_DfuImage == null)
         {
            return;
         }

         var device = DeviceEntity.GetDeviceEntity(
            GuiMng.Get.DeviceViews.GetCheckedDevices()[0]);

         // The image must be a valid DFU file for the checked device's VID.
         if (!_DfuImage.IsDfuFileValid(device.VID))
         {
            return;
         }

         _DeviceConversion = false;

         // If the device's own info lists the image's VID and PID, the file is for the same model
         // and no conversion is needed.
         if (!device.DeviceInfo.Contains(_DfuImage.VID, _DfuImage.PID))
         {
            var oldDevCfg = DeviceMng.Create(device.DeviceInfo.Key);

            var deviceManifest = ConfigManifestMng.Get().GetDevice(
               _DfuImage.VID, _DfuImage.PID);
            if (deviceManifest == null)
            {
               // New device version that isn't in the manifest.
               
               return;
            }

            // A known but different model is accepted only if the current model's device manager
            // allows conversion to it.
            if (!oldDevCfg.AllowedToConvertDevice(deviceManifest.Key))
            {
               return;
            }

            _DeviceConversion = true;
         }

         _IsDfuFileValid = true;
      }

      /// <summary>
      /// Checking or unchecking a device changes the count and the target, so the state is
      /// recomputed.
      /// </summary>
      private void DeviceView_Checked(object sender, EventArgs e)
      {
         UpdateCanProgram();
      }

      private void DeviceView_Update(
         object sender, DeviceView.DeviceViewUpdateEventArgs e)
      {
         UpdateCanProgram();
      }

      /// <summary>
      /// Clears the in-progress flag before recomputing, so OK is enabled again if the other
      /// conditions still hold.
      /// </summary>
      private void TaskGroup_Finished(object sender, EventArgs e)
      {
         _ProgrammingInProgress = false;
         UpdateCanProgram();
      }
   }
}
