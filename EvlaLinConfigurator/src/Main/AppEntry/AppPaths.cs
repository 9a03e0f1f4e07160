using System;
using System.IO;
using ZenteVel.FileAccess;

namespace EvlaLinConfigurator.Main.AppEntry
{
    /// <summary>
    /// The program's folders, handed to FileSystemAccess at start: settings, logs and cultures in
    /// the common application data folder, packages and help files beside the program.
    /// </summary>
    public static class AppPaths
    {
        private const string APP_FOLDER = "EvlaLinConfigurator";
        private const string SETTINGS_FOLDER = "CommonAppSettings";
        private const string CULTURES_FOLDER = "Cultures";

        private static readonly IFileAccess _Interface = new AppFileAccess();

        public static IFileAccess GetInterface()
        {
            return _Interface;
        }

        /// <summary>
        /// The base folder of a view. The folders the program writes into are created when first
        /// asked for; the program's own folder exists already.
        /// </summary>
        private static string GetBaseFolder(ViewType View)
        {
            string Common = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), APP_FOLDER);
            string Folder;

            switch (View)
            {
                // ZenteVel's Logs folder (AppData), the folder that LogPath names and the trace
                // listener's file (Host) all lie in the settings folder.
                case ViewType.AppData:
                case ViewType.Host:
                case ViewType.CommonAppSettings:
                    Folder = Path.Combine(Common, SETTINGS_FOLDER);
                    break;
                case ViewType.SystemCultures:
                    Folder = Path.Combine(Common, CULTURES_FOLDER);
                    break;
                case ViewType.AddonsInstallPath:
                case ViewType.File:
                    return AppDomain.CurrentDomain.BaseDirectory;
                default:
                    throw new ArgumentOutOfRangeException("View", View, "No folder for this view.");
            }

            Directory.CreateDirectory(Folder);
            return Folder;
        }

        private class AppFileAccess : IFileAccess
        {
            /// <summary>
            /// A relative path is resolved under the view's folder, an absolute one is kept; an
            /// empty one gives the folder itself and null gives null.
            /// </summary>
            public string GetFullPath(ViewType basePath, string relativePath)
            {
                if (relativePath == null)
                {
                    return null;
                }

                return Path.GetFullPath(Path.Combine(GetBaseFolder(basePath), relativePath));
            }

            public DirectoryInfo GetDirectory(ViewType basePath, string relativePath)
            {
                string FullPath = GetFullPath(basePath, relativePath);
                return FullPath == null ? null : new DirectoryInfo(FullPath);
            }
        }
    }
}
