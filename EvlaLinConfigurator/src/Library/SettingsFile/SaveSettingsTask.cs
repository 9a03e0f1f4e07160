using EvlaLinConfigurator.Library.Export;
using EvlaLinConfigurator.Library.Properties;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel;
using ZenteVel.ConfigMng;
using ZenteVel.FileAccess;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Tasks;
using System;
using System.IO;
using System.Resources;
using System.Text;

namespace EvlaLinConfigurator.Library.SettingsFile
{
    /// <summary>
    /// Class to store settings.
    /// </summary>
    public class SaveSettingsTask : TaskBase, ITaskSource, ITaskData
    {
        /// <summary>
        /// Filled only in DoSave from the source task; null until then.
        /// </summary>
        private Settings _SettingsToStore;
        private ConfigUiHost _Host;
        private IFileIO _FileIO;
        private IPackage _Package;

        /// <summary>
        /// Constructor to use when you need to create settings.
        /// </summary>
        /// <param name="Host">Config ui host.</param>
        /// <param name="FileInfo">File.</param>
        /// <param name="PackInfo">Package data.</param>
        public SaveSettingsTask(ConfigUiHost Host, IFileIO FileInfo, IPackage PackInfo)
        {
            _Host = Host;
            _FileIO = FileInfo;
            _Package = PackInfo;
        }

        /// <summary>
        /// Constructor to use when you have settings.
        /// </summary>
        /// <param name="FileInfo">File.</param>
        /// <param name="PackInfo">Package data.</param>
        public SaveSettingsTask(IFileIO FileInfo, IPackage PackInfo)
        {
            _FileIO = FileInfo;
            _Package = PackInfo;
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        /// <param name="Source">Settings information.</param>
        /// <returns>Error code (-1 for passed).</returns>
        private int DoSave(ITask Source)
        {
            ITaskData SourceAsData = (ITaskData)Source;

            if(SourceAsData.IsSettingsAvailable())
            {
                _SettingsToStore = SourceAsData.GetSettings();
            }
            else
            {
                return TaskError.SETTING_CANT_GET_FROM_SOURCE;
            }

            // Without a host from the caller, one is built for the source task's configuration in
            // the user's selected culture and filled with the settings, because the preview and
            // search visitors need it.
            if (_Host == null)
            {
                //create a new Host
                String Language = Main.Configurator.GetCommonAppSettingKeyValue("CultureSelection");
                _Host = ConfigUiHostFactory.Create(((ITaskSource)Source).GetConfigInfo().Key, Language, null);
                _Host.Update(_SettingsToStore);
            }

            // File IO errors are mapped to the task's error codes, success included.
            return SettingsTaskHelper.ConvertFileIoError(CreateandSavePackage());
        }

        /// <summary>
        /// Creates and saves the package.
        /// </summary>
        /// <returns>Error code.</returns>
        private FileIoErrorEnum CreateandSavePackage()
        {
            //create settings
            using (MemoryStream MainSettings = SettingsFactory.SerializeSettingsToXmlStream(_SettingsToStore))
            {
                _Package.AddMainSettings(MainSettings);
            }

            //create preview settings
            ExportSettingsToHtml Exporter = new ExportSettingsToHtml(true, false, 0);
            _Host.Visit(Exporter);
            // A null export becomes an empty preview part rather than an exception.
            using (MemoryStream PreviewSettings = new MemoryStream(Encoding.UTF8.GetBytes(Exporter.GetOutput ?? "")))
            {
                // The stream is already at 0 after construction; resetting it keeps the read
                // position explicit.
                PreviewSettings.Position = 0;
                _Package.AddPreview(PreviewSettings);
            }

            //create search properties document
            CreateSearchProp PropertyVisitor = new CreateSearchProp();
            _Host.Visit(PropertyVisitor);
            PropConverter PropToStream = new PropConverter(new PropParent(new PropSettings(PropertyVisitor.GetOutput)));
            _Package.AddProperties(PropToStream.SerializePropSettings());
            
            return _FileIO.SaveSync(_Package.GetPackage());
        }

        /// <summary>
        /// Starts the save configuration.
        /// </summary>
        /// <param name="Source">Configuration details.</param>
        /// <param name="Token">Cancellation token.</param>
        public override void Start(ITask Source, System.Threading.CancellationToken Token)
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "SaveSettingsTasks>Start: Started.");
            // Cancellation is checked only before saving starts; error 10 marks a user cancel.
            if (Token.IsCancellationRequested)
            {
                _Result = TaskResult.Error;
                _Error = TaskError.USER_CANCELED;
                Log.Logger.LogEvent(LogEventType.Information, 0, "SaveSettingsTasks>Start: User cancelled.");
            }
            else
            {
                _Error = DoSave(Source);
                if (_Error == TaskError.NO_ERROR)
                {
                    _Result = TaskResult.Done;
                    Log.Logger.LogEvent(LogEventType.Information, 0, "SaveSettingsTasks>Start: Success.");
                }
                else
                {
                    _Result = TaskResult.Error;
                    Log.Logger.LogEvent(LogEventType.Information, 0, "SaveSettingsTasks>Error: {0}.", _Error);
                }
            }
            OnUpdate(TaskUpdateType.Finished);
        }

        /// <summary>
        /// Gets the ConfigXmlInfo for this task.
        /// </summary>
        /// <returns>ConfigXmlInfo for this task.</returns>
        public ConfigXmlInfo GetConfigInfo()
        {
            // Null until DoSave has taken settings from the source.
            return _SettingsToStore.GetConfigInfo;
        }

        /// <summary>
        /// Determines if the ds is available.
        /// </summary>
        /// <returns>true to indicate that it is available.</returns>
        public bool IsDsAvailable()
        {
            // This task produces settings, never a memory dump.
            return false;
        }
        
        /// <summary>
        /// Gets the data source.
        /// </summary>
        /// <returns>Valid if passed according to ds available.</returns>
        public Mem GetOutputDs()
        {
            return null;
        }

        /// <summary>
        /// Determines if the settings are available.
        /// </summary>
        /// <returns>true to indicate that it is avaulable</returns>
        public bool IsSettingsAvailable()
        {
            if(_SettingsToStore == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the settings stored.
        /// </summary>
        /// <returns>Valid if passed according to IsSettingsAvailable.</returns>
        public Settings GetSettings()
        {
            return _SettingsToStore;
        }
    }
}
