/*
 * Holds the state of a save-file dialog shared through one static instance: base file name,
 * extension, how many files will be written and which folder to use. Callers first call Create to
 * set the extension and count, and optionally the name, then bind to the instance, then call
 * GetFileIO to get writers for the chosen paths. Extra files get a numbered suffix, so a name of
 * config with three files yields config, config_2 and config_3. Each setter raises change notices
 * for the derived properties that depend on it, such as DirPath and DoesFilesExist, so bound views
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using EvlaLinConfigurator.UiCore;
using ZenteVel.GUI;
using ZenteVel.Culture;
using ZenteVel.FileAccess;
using WF = System.Windows.Forms;

namespace EvlaLinConfigurator.GUI.Manager
{
    public class FileSavePickerView : ViewBase
    {
        /// <summary>
        /// GetFileIO and GetDirectory read this without a null check, so Create must have run
        /// first.
        /// </summary>
        internal static FileSavePickerView _Singleton;

        private int _NumOfFiles;
        private string _FileName;
        private string _FileExtension;
        /// <summary>
        /// Desktop starts selected; GetDirectory gives My Documents precedence over Desktop and
        /// uses the browse path only when both are false.
        /// </summary>
        private bool _DesktopLocation = true;
        private bool _MyDocumentsLocation = false;
        private bool _BrowseLocation = false;

        private Command _Browse;
        /// <summary>
        /// Starts at the desktop folder and is the folder the browse dialog opens on.
        /// </summary>
        private string _BrowsePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

        /// <summary>
        /// Reuses an existing instance, so the name and location from an earlier dialog carry over;
        /// only the extension and count are replaced.
        /// </summary>
        internal static FileSavePickerView Create(string FileExtension, int FileCount)
        {
            if (_Singleton == null)
            {
                _Singleton = new FileSavePickerView();
            }

            _Singleton._FileExtension = FileExtension;
            _Singleton._NumOfFiles = FileCount;

            _Singleton.NotifyPropertyChanged("FileExtension");
            _Singleton.NotifyPropertyChanged("DoesFilesExist");
            _Singleton.NotifyPropertyChanged("InvalidCharsInFileNames");
            return _Singleton;
        }

        /// <summary>
        /// Sets extension and count through the other overload first, which may create the
        /// instance, then overrides the file name.
        /// </summary>
        internal static FileSavePickerView Create(string FileName, string FileExtension, int FileCount)
        {
            Create(FileExtension, FileCount);
            _Singleton._FileName = FileName;

            _Singleton.NotifyPropertyChanged("FileName");
            return _Singleton;
        }

        internal static EvlaLinConfigurator.Library.IO.FileIO GetFileIO()
        {
            return new EvlaLinConfigurator.Library.IO.FileIO(_Singleton.GetDirectory(), _Singleton.FileName, _Singleton._FileExtension);
        }

        /// <summary>
        /// Returns null for positions outside 0 to count minus 1. Position 0 uses the bare name;
        /// position n uses the suffix _(n+1), so position 1 of config gives config_2.
        /// </summary>
        internal static EvlaLinConfigurator.Library.IO.FileIO GetFileIO(int FilePosition)
        {
            if (FilePosition < 0)
            {
                return null;
            }

            if (FilePosition > _Singleton._NumOfFiles - 1)
            {
                return null;
            }

            string OriginalFileName;
            if (FilePosition == 0)
            {
                OriginalFileName = _Singleton.FileName;
            }
            else
            {
                OriginalFileName = _Singleton.FileName + "_" + (FilePosition + 1).ToString();
            }

            return new EvlaLinConfigurator.Library.IO.FileIO(_Singleton.GetDirectory(), OriginalFileName, _Singleton._FileExtension);
        }

        /// <summary>
        /// Does nothing before the first Create.
        /// </summary>
        internal static void SetFileCount(int NumOfFiles)
        {
            if (_Singleton != null)
            {
                _Singleton._NumOfFiles = NumOfFiles;
                _Singleton.NotifyPropertyChanged("MultipleFilesString");
                _Singleton.NotifyPropertyChanged("MultipleFilesStringVisible");
            }
        }

        /// <summary>
        /// The default file name comes from a culture lookup of a fixed key, so it follows the
        /// user's language.
        /// </summary>
        internal FileSavePickerView()
        {
            _Browse = new Command(CmdBrowse, true);
            ICultureSource Culture = UiCore.ConfigMng.CultureMng.Get().Factory().GetCulture();
            _FileName = Culture.GetUserName("com.ralsanix.evlalin.shell.gui.DefaultFileName");
        }
        
        /// <summary>
        /// Checks the whole list from GetFilePaths, so it covers every file of a multi-file save.
        /// </summary>
        public bool DoesFilesExist
        {
            get
            {
                return EvlaLinConfigurator.Library.IO.FileIO.DoFilesExist(GetFilePaths());
            }
        }

        public bool InvalidCharsInFileNames
        {
            get
            {
                return (EvlaLinConfigurator.Library.IO.FileIO.InvalidCharsInFileName(this.FileName));
            }
        }

        public bool DesktopLocation
        {
            get
            {
                return _DesktopLocation;
            }

            set
            {
                _DesktopLocation = value;
                NotifyPropertyChanged("DesktopLocation");
                NotifyPropertyChanged("DirPath");
                NotifyPropertyChanged("DoesFilesExist");
                NotifyPropertyChanged("InvalidCharsInFileNames");
            }
        }

        public bool MyDocumentsLocation
        {
            get
            {
                return _MyDocumentsLocation;
            }

            set
            {
                _MyDocumentsLocation = value;
                NotifyPropertyChanged("MyDocumentsLocation");
                NotifyPropertyChanged("DirPath");
                NotifyPropertyChanged("DoesFilesExist");
                NotifyPropertyChanged("InvalidCharsInFileNames");
            }
        }

        public bool BrowseLocation
        {
            get
            {
                return _BrowseLocation;
            }

            set
            {
                _BrowseLocation = value;
                NotifyPropertyChanged("BrowseLocation");
                NotifyPropertyChanged("DirPath");
                NotifyPropertyChanged("DoesFilesExist");
                NotifyPropertyChanged("InvalidCharsInFileNames");
            }
        }

        public string FileName
        {
            get
            {
                return _FileName;
            }

            set
            {
                _FileName = value;

                NotifyPropertyChanged("FileName");
                NotifyPropertyChanged("MultipleFilesString");
                NotifyPropertyChanged("DoesFilesExist");
                NotifyPropertyChanged("InvalidCharsInFileNames");
            }
        }

        public string FileExtension
        {
            get
            {
                // The stored extension has no dot; this adds one, so xml becomes .xml.
                return "." + _FileExtension;
            }
        }

        public string MultipleFilesString
        {
            get
            {
                // Example: name config, extension xml, three files gives config.xml, config_2.xml,
                // config_3.xml; with a count of zero or one only the first name appears.
                string ReturnString = _FileName + "." + _FileExtension;

                for (int Files = 1; Files < _NumOfFiles; Files++)
                {
                    ReturnString = ReturnString + ", " + _FileName + "_" + (Files + 1).ToString() + "." + _FileExtension;
                }

                return ReturnString;
            }
        }

        public Visibility MultipleFilesStringVisible
        {
            get
            {
                if (_NumOfFiles > 1)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public string DirPath
        {
            get
            {
                return (GetDirectory());
            }
        }

        /// <summary>
        /// Reads the location flags through _Singleton rather than this, so it needs Create to have
        /// run.
        /// </summary>
        private string GetDirectory()
        {
            if (_Singleton.MyDocumentsLocation)
            {
                return (System.Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            else
                if (_Singleton._DesktopLocation)
                {
                    return System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }

            return (_BrowsePath);
        }

        private List<string> GetFilePaths()
        {
            List<string> ReturnList = new List<string>();
            // Paths are the directory and file name joined with a backslash, named the same way
            // MultipleFilesString shows them.
            string Path = GetDirectory() + @"\" + this.FileName + this.FileExtension;
            ReturnList.Add(Path);

            for (int Files = 1; Files < _NumOfFiles; Files++)
            {
                Path = GetDirectory() + @"\" + this.FileName + "_" + (Files + 1).ToString() + "." + _FileExtension;
                ReturnList.Add(Path);
            }

            return ReturnList;
        }

        private void CmdBrowse()
        {
            // BrowseLocation is set before the dialog opens and stays set if the user cancels,
            // leaving the earlier browse path, initially the desktop, as the directory.
            this.BrowseLocation = true;

            WF.FolderBrowserDialog fbd = new WF.FolderBrowserDialog();
            fbd.SelectedPath = _BrowsePath;

            if (fbd.ShowDialog() == WF.DialogResult.OK)
            {
                _BrowsePath = fbd.SelectedPath;
                NotifyPropertyChanged("DirPath");
                NotifyPropertyChanged("DoesFilesExist");
                NotifyPropertyChanged("InvalidCharsInFileNames");
            }
        }

        public Command CBrowse
        {
            get
            {
                return _Browse;
            }
        }
    }
}
