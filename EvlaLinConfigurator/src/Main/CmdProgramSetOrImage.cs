/*
 * Loads a settings package from a file and programs the matching devices with its settings and,
 * when the package carries valid firmware, with its firmware image, then shuts the application
 * down. Start builds a device filter and an optional DFU image, then starts an exclusive task
 * group. When the group raises Finished, Group_Finished turns the result into the exit code. The
 * two static fields hold the running session between these calls. A non-null _DfuImage makes a
 * second Start log an error and return.
 */
namespace EvlaLinConfigurator.Main
{
    using System.Windows;

    using GUI.Manager;
    using GUI.ViewModels.TaskGroupGui;
    using Library.IO;
    using ZenteVel.DFU;
    using ZenteVel.ConfigMng;
    using ZenteVel.Tasks;
    using ZenteVel.Devices;
    using ZenteVel.Setting;
    using ZenteVel.Package.Device;
    using ZenteVel.Package.Manifest;
    using ZenteVel.Logging;

    /// <summary>
    /// Programs a settings set or the firmware image of a device.
    /// </summary>
    public class CmdProgramSetOrImage
    {
        /// <summary>
        /// The group built by Start; Group_Finished reads its ErrorCode and then clears it.
        /// </summary>
        private static TaskGroup _TaskGroup;

        /// <summary>
        /// Image of the current session; Group_Finished disposes and clears it after the group
        /// ends.
        /// </summary>
        private static DfuFile _DfuImage;

        /// <summary>
        /// Starts this class.
        /// </summary>
        /// <param name="FilePath">
        /// The file path. 
        /// </param>
        public static void Start(string FilePath)
        {
            Log.Logger.LogEvent(LogEventType.Debug, 0, "CmdProgramSetOrImage>Start: Start.");
            
            if (_DfuImage != null)
            {
                Log.Logger.LogEvent(LogEventType.Error, 0, "CmdProgramSetOrImage>Start: Session in progress.");
                return;
            }

            SettingsPackageIo SettingsPackageIo = new SettingsPackageIo(FilePath);

            Settings Settings = SettingsPackageIo.GetMainSettings();

            // Without main settings nothing is programmed: the GUI is asked to close and the
            // application exits with code 1000.
            if (Settings == null)
            {
                GuiMng.Get.IsRequestClose = true;
                Application.Current.Shutdown(1000);
                return;
            }

            PackFirmwareInfo FirmwareInfo = SettingsPackageIo.GetFirmwareInfo();
            DeviceCollectionFilter DevColFilter;
            string ExactMatchDev = null;

            // Without valid firmware there is no exact match device, and the filter accepts every
            // device listed by the manifest config for the settings' key.
            if (!FirmwareInfo._IsValid)
            {
                DevColFilter = new DeviceCollectionFilter();

                foreach (string DevKey in ConfigManifestMng.Get().GetConfig(Settings.GetInfo.Key).Devices)
                {
                    DevColFilter.AddDevice(DevKey);
                }
            }
            else
            {
                // The firmware's VID/PID select the exact match device; other device managers are
                // added when they are allowed to convert to that device.
                DeviceManifestDef DeviceManifest = ConfigManifestMng.Get().GetDevice(FirmwareInfo._Vid, FirmwareInfo._Pid);
                // Firmware for a device that no manifest knows closes the application the same way.
                if (DeviceManifest == null)
                {
                    GuiMng.Get.IsRequestClose = true;
                    Application.Current.Shutdown(1000);
                    return;
                }
                ExactMatchDev = DeviceManifest.Key;
                DevColFilter = new DeviceCollectionFilter(ExactMatchDev);

                foreach (DeviceMng DevMng in DeviceMng.Managers)
                {
                    // The manifest's own key is skipped because it was already passed to the
                    // filter's constructor.
                    if (DevMng.Key != DeviceManifest.Key && DevMng.AllowedToConvertDevice(DeviceManifest.Key))
                    {
                        DevColFilter.AddDevice(DevMng.Key);
                    }
                }
            }

            if (FirmwareInfo._IsValid)
            {
                // The image is built from the package's firmware and initialised before it reaches
                // the task group; without valid firmware the tasks get null.
                _DfuImage = new DfuFile(SettingsPackageIo.GetFirmware());
                _DfuImage.Init();
            }
            else
            {
                _DfuImage = null;
            }

            // Buffered tasks from earlier groups are cleared before the new group is created.
            TaskGroup.ClearBufferedTasks();

            _TaskGroup = ConfiguratorTasks.AutoProgramAndWriteSettings(
                DevColFilter,
                ExactMatchDev,
                _DfuImage,
                SettingsPackageIo.GetAllSettingsOc(),
                new RebootDeviceInDfuView());

            // The handler is attached before StartExclusive, so it is in place for any finish
            // raised from the start call.
            _TaskGroup.Finished += Group_Finished;

            Log.Logger.LogEvent(LogEventType.Debug, 0, "CmdProgramSetOrImage>Start: TaskGroup start.");
            _TaskGroup.StartExclusive();
        }

        /// <summary>
        /// Handles the finishing of the task group.
        /// </summary>
        /// <param name="sender">
        /// The task result. 
        /// </param>
        /// <param name="e">
        /// not used. 
        /// </param>
        private static void Group_Finished(object sender, System.EventArgs e)
        {
            // The sender is unboxed as a TaskResult, so the Finished event must pass the result as
            // sender.
            Log.Logger.LogEvent(LogEventType.Debug, 0, "CmdProgramSetOrImage>Group_Finished: Start.");
            // A failed group exits with its error code; a finished one exits with 0.
            int ReturnCode = (TaskResult)sender == TaskResult.Error ? _TaskGroup.ErrorCode : 0;

            GuiMng.Get.IsRequestClose = true;

            Log.Logger.LogEvent(LogEventType.Debug, 0, "CmdProgramSetOrImage>Group_Finished: Shutdown App. Return code: {0}. ", ReturnCode);
            Application.Current.Shutdown(ReturnCode);

            // Session state is cleared after Shutdown is requested, and the image is disposed only
            // when one was loaded.
            _TaskGroup = null;
            if (_DfuImage != null)
            {
                _DfuImage.Dispose();
                _DfuImage = null;
            }
        }
    }
}
