/*
 * Backs the popup that saves the current settings to a file. It uses the given file name, or a
 * localized default when the name is blank, and prepares the shared file-picker state. Save and
 * cancel arrive as bool property setters bound to the view. Save asks before overwriting an
 * existing file, writes through `ConfiguratorTasks`, closes the tool window and passes the chosen
 * path to the optional callback.
 */
using System;
using System.Windows;
using System.IO;
using ZenteVel.Culture;

using Microsoft.Win32;
using EvlaLinConfigurator.GUI.Manager;
using ZenteVel.GUI;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.GUI.ViewModels.SettingsTab
{
    /// <summary>
    /// The ViewModel class
    /// </summary>
    internal class SaveSettingsToFilePopup : ViewBase
    {
        EntityView _View;
        Action<string> _SaveAsAction;
        string _FileName;
        bool _OpenPopup = true;
        public SaveSettingsToFilePopup(string FileName, EntityView View, Action<string> SaveAsAction)
        {
            // Null, empty or whitespace-only names fall back to the culture's default file name.
            if (!string.IsNullOrWhiteSpace(FileName))
            {
                _FileName = FileName;
            }
            else
            {
                ICultureSource userText = CultureMng.Get().Factory().GetCulture();
                _FileName = userText.GetUserName("com.ralsanix.evlalin.shell.gui.DefaultFileName");
            }

            _View = View;
            _SaveAsAction = SaveAsAction;
            // The picker state lives in a static singleton, which `SaveToFileContent` and
            // `GetFileIO(0)` later read back.
            FileSavePickerView.Create(_FileName, Settings.GetExtension(), 1);
        }

        public bool OpenPopup { get { return _OpenPopup; } set { _OpenPopup = value; NotifyPropertyChanged("OpenPopup"); } }

        public FileSavePickerView SaveToFileContent { get { return FileSavePickerView._Singleton; } }

        /// <summary>
        /// Buttons are modeled as bool properties: the getter always reads false, and setting true
        /// raises the change and runs the action.
        /// </summary>
        public bool CancelButton { get { return false; } set { if (value) { NotifyPropertyChanged("CancelButton"); CmdCancel(); } } }
        public bool SaveButton
        {
            get { return false; }
            set
            {
                if (value)
                {
                    // Answering No to the overwrite warning returns before anything is saved,
                    // leaving the popup open.
                    if (SaveToFileContent.DoesFilesExist)
                    {
                        MessageBoxResult result = MessageBox.Show("The file will be overwritten.  Do you wish to continue?", "Warning", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.No)
                        {
                            return;
                        }
                    }
                    NotifyPropertyChanged("SaveButton"); CmdSetSaveAs();
                }
            }
        }

        void CmdSetSaveAs()
        {
            // Saves before closing, and the callback runs after the close with the path of the
            // picker's first file entry.
            ConfiguratorTasks.SaveSettingsToFile(_View, FileSavePickerView.GetFileIO(0));
            _View.CloseToolWindow();

            if (_SaveAsAction != null)
            {
                _SaveAsAction(FileSavePickerView.GetFileIO(0).FilePath);
            }
        }

        void CmdCancel()
        {
            _View.CloseToolWindow();
        }
    }
}
