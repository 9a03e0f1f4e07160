/*
 * Keeps common application settings in one static AppConfig backed by CommonAppSettings.xml,
 * resolved through the CommonAppSettings view of FileSystemAccess. It exposes string get and store
 * calls over that AppConfig. The main window's maximized flag and bounds are written to and read
 * back from fixed keys through those same calls. The class also creates the settings and log
 * folders and lists files that match an extension. Directory failures are logged, not thrown,
 * unless their exception type is not one of the handled ones.
 */
using EvlaLinConfigurator.Library.AppSettings;

namespace EvlaLinConfigurator.Main
{
    using System.Windows;
    using System.Collections.Generic;
    using System.IO;
    using System.Configuration;
    using System;
    using System.Globalization;

    using Utility;
    using Library;
    using Library.IO;

    using ZenteVel.Logging;
    using ZenteVel.FileAccess;

    /// <summary>
    /// Is the main state for this module.
    /// </summary>
    internal class Configurator
    {
        /// <summary>
        /// The settings, which can be stored in file.
        /// </summary>
        private static AppConfig _Settings = new AppConfig(new FileIO(FileSystemAccess.FileAccessor.GetFullPath(ViewType.CommonAppSettings, "CommonAppSettings.xml")));

        /// <summary>
        ///  Gets a string value from application settings.
        /// </summary>
        /// <param name="Key">
        /// The Key. 
        /// </param>
        /// <returns>
        /// The Value. 
        /// </returns>
        public static string GetCommonAppSettingKeyValue(string Key)
        {
            // A null result is taken by ConfigureMainWindow to mean that no window state is stored
            // yet.
            return _Settings.GetValue(Key);
        }

        /// <summary>
        /// Stores the value to the setting key name.
        /// </summary>
        /// <param name="Key">
        /// The key. 
        /// </param>
        /// <param name="Value">
        /// The value. 
        /// </param>
        public static void SetCommonAppSetting(string Key, string Value)
        {
            _Settings.StoreValue(Key, Value);
        }

        /// <summary>
        /// Gets the stored settings instance.
        /// </summary>
        /// <returns>
        /// The instance of AppConfig. 
        /// </returns>
        public static AppConfig GetSettings()
        {
            return _Settings;
        }

        /// <summary>
        /// Stores the given window state.
        /// </summary>
        /// <param name="MainWindow">
        /// The main window. 
        /// </param>
        public static void StoreMainWindowState(Window MainWindow)
        {
            // Only the Maximized and Normal states are stored; a minimized window leaves every key
            // unchanged.
            if (MainWindow.WindowState == WindowState.Maximized)
            {
                // Bounds are not written while maximized, so the last Normal bounds stay stored
                // for restoring later.
                SetCommonAppSetting("MainWindowIsMaximized", "True");
            }
            else if (MainWindow.WindowState == WindowState.Normal)
            {
                SetCommonAppSetting("MainWindowIsMaximized", "False");
                // Invariant culture keeps the decimal point fixed, so a width of 1024.5 is stored
                // as "1024.5" on every locale and parses back in ConfigureMainWindow.
                SetCommonAppSetting(
                    "MainWindowPositionTop", 
                    MainWindow.Top.ToString(CultureInfo.InvariantCulture));
                SetCommonAppSetting("MainWindowPositionLeft", MainWindow.Left.ToString(CultureInfo.InvariantCulture));
                SetCommonAppSetting("MainWindowHeight", MainWindow.Height.ToString(CultureInfo.InvariantCulture));
                SetCommonAppSetting("MainWindowWidth", MainWindow.Width.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Configures the given window by using the stored settings.
        /// </summary>
        /// <param name="MainWindow">The MainWindow.</param>
        public static void ConfigureMainWindow(Window MainWindow)
        {
            string IsMaximized = GetCommonAppSettingKeyValue("MainWindowIsMaximized");
            // Nothing stored yet: the window keeps its default location and size.
            if (IsMaximized == null)
            {
                return;
            }

            if (IsMaximized == "True")
            {
                // Manual startup location makes WPF place the window from Top and Left instead of
                // centring it.
                MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                MainWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                MainWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                MainWindow.WindowState = WindowState.Normal;

                string Top = GetCommonAppSettingKeyValue("MainWindowPositionTop");
                string Left = GetCommonAppSettingKeyValue("MainWindowPositionLeft");
                string Height = GetCommonAppSettingKeyValue("MainWindowHeight");
                string Width = GetCommonAppSettingKeyValue("MainWindowWidth");

                MainWindow.Top = Convert.ToDouble(Top, CultureInfo.InvariantCulture);
                MainWindow.Left = Convert.ToDouble(Left, CultureInfo.InvariantCulture);
                MainWindow.Height = Convert.ToDouble(Height, CultureInfo.InvariantCulture);
                MainWindow.Width = Convert.ToDouble(Width, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Creates EvlaLinConfigurator and CommonAppSettings folder under common application data.
        /// </summary>
        public static void CreateCommonAppDataFolders()
        {
            // An empty relative path resolves to the CommonAppSettings base folder itself.
            CreateDirectory(FileSystemAccess.FileAccessor.GetFullPath(ViewType.CommonAppSettings, string.Empty));
        }

        /// <summary>
        /// Creates the Log folder.
        /// </summary>
        public static void CreateLogFolder()
        {
            // The log folder name comes from the LogPath entry of the application's configuration
            // file, resolved under the CommonAppSettings view.
            CreateDirectory(FileSystemAccess.FileAccessor.GetFullPath(ViewType.CommonAppSettings, ConfigurationManager.AppSettings["LogPath"]));
        }

        /// <summary>
        /// Searches files by the given wildcard extension.
        /// </summary>
        /// <param name="FilePath">
        /// The file path. 
        /// </param>
        /// <param name="SearchWildcard">
        /// The search wildcard. 
        /// </param>
        /// <returns>
        /// The list of the files found. 
        /// </returns>
        public static List<string> SearchForFiles(string FilePath, string SearchWildcard)
        {
            // The result is never null: a missing folder, no matches or a failed search all return
            // a list, possibly empty.
            List<string> FilesFoundList = new List<string>();

            if (!Directory.Exists(FilePath))
            {
                return FilesFoundList;
            }

            try
            {
                // The match is done by General.GetFilesByExactMatchExtension with the given
                // wildcard; each hit is returned as its full path.
                FileInfo[] aFile = General.GetFilesByExactMatchExtension(new DirectoryInfo(FilePath), SearchWildcard);  
                if (aFile.Length == 0)
                {
                    return FilesFoundList;
                }

                foreach (FileInfo FI in aFile)
                {
                    FilesFoundList.Add(FI.FullName);
                }
            }
            catch (Exception ex)
            {
                // Exceptions during the search are logged, and the paths collected up to that
                // point are returned.
                Log.Logger.LogEvent(LogEventType.Error, 0, "Configurator>SearchForFiles.  Exception: " + ex);
            }

            return FilesFoundList;
        }

        /// <summary>
        /// Creates the directory.
        /// </summary>
        /// <param name="DirectoryPath">
        /// The directory path. 
        /// </param>
        private static void CreateDirectory(string DirectoryPath)
        {
            // A null path is only logged as a warning; nothing is created and nothing is thrown.
            if (DirectoryPath == null)
            {
                Log.Logger.LogEvent(LogEventType.Warning, 0, "Configurator>CreateDirectory.  Path is null.");
            }
            else
            {
                if (!Directory.Exists(DirectoryPath))
                {
                    try
                    {
                        // Path, argument, I/O, support and access errors are logged as warnings
                        // and swallowed, so startup goes on without the folder.
                        Directory.CreateDirectory(DirectoryPath);
                    }
                    catch (PathTooLongException pex)
                    {
                        Log.Logger.LogEvent(LogEventType.Warning, 0, "Configurator>CreateDirectory.  PathTooLongException: " + pex);
                    }
                    catch (IOException ioex)
                    {
                        Log.Logger.LogEvent(LogEventType.Warning, 0, "Configurator>CreateDirectory.  IOException: " + ioex);
                    }
                    catch (ArgumentNullException anex)
                    {
                        Log.Logger.LogEvent(LogEventType.Warning, 0, "Configurator>CreateDirectory.  ArgumentNullException: " + anex);
                    }
                    catch (ArgumentException aex)
                    {
                        Log.Logger.LogEvent(LogEventType.Warning, 0, "Configurator>CreateDirectory.  ArgumentException: " + aex);
                    }
                    catch (NotSupportedException nsex)
                    {
                        Log.Logger.LogEvent(LogEventType.Warning, 0, "Configurator>CreateDirectory.  NotSupportedException: " + nsex);
                    }
                    catch (UnauthorizedAccessException uaex)
                    {
                        Log.Logger.LogEvent(LogEventType.Warning, 0, "Configurator>CreateDirectory.  UnauthorizedAccessException: " + uaex);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is logged as critical and rethrown with its original
                        // stack trace.
                        Log.Logger.LogEvent(LogEventType.Critical, 0, "Configurator>CreateDirectory.  Exception: " + ex);
                        throw;
                    }
                }
            }
        }
    }
}
