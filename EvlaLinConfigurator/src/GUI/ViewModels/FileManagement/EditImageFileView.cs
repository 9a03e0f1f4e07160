/*
 * Drives the window for editing a settings package: it loads a package file, lets the user
 * reorder, add and remove its settings parts, attach or drop one firmware file, and then commit or
 * revert. The package comes either from the constructor path or from the file prompt. It is
 * wrapped in a `PackageEdit` held in `_SettingsChange`, which stays null until a supported file is
 * loaded. Each command handler changes that `PackageEdit`, raises `SettingList` and/or
 * `FirmwareList` so the bindings re-read the lists, then recomputes the `CanExecute` flags. Both
 * `UpdateSettingsButtons` and `UpdateFirmwareButtons` end in `UpdateApply`. `Open` must be called
 * after construction to create the window, which the apply-close and cancel commands later close.
 */
using System;

using System.Windows;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.IO;

using ZenteVel.GUI;
using ZenteVel.Setting;

using EvlaLinConfigurator.GUI.ViewModels.Common;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Library.SettingsFile;

using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.GUI.ViewModels.FileManagement
{
    /// <summary>
    /// The View-Model for the settings file manager.  The purpose is to provide
    /// the content for the settings file manager view and handle the record keeping
    /// related to edits to the settings file being worked on.
    /// </summary>
    public class EditImageFileView : ViewBase
    {
        /// <summary>
        /// Created by `Open` and closed by the apply-close and cancel handlers, so those two
        /// commands need `Open` to have run first.
        /// </summary>
        private Window _Win;

        /// <summary>
        /// Starts true and is set false when `ConfigurationSupported` rejects a file, so the view
        /// can report that the file is unsupported.
        /// </summary>
        private bool _IsSettingsSupported = true;
        /// <summary>
        /// Holds the pending edits for the loaded package, or null when none is loaded or the file
        /// was rejected. The list, firmware, revert and apply handlers and the `Update*` methods
        /// call it directly and rely on it being set.
        /// </summary>
        private PackageEdit _SettingsChange = null;
        private SettingsPart _SelectedSetting = null;

        /// <summary>
        /// Becomes true only after a file has passed `ConfigurationSupported`, either in the
        /// constructor or in `CSettingEditGetPath`.
        /// </summary>
        private bool _IsPathValid = false;

        private Command _CmdSettingEditGetPath;//Settings open
        private Command _CmdSettingEditFwAdd;
        private Command _CmdSettingEditFwDelete;

        /// <summary>
        /// Initial enablement is set in the constructor. Move up, move down, settings delete,
        /// firmware delete, revert and apply start disabled until the `Update*` methods re-evaluate
        /// them.
        /// </summary>
        private Command _CmdSettingsEditMoveUp;
        private Command _CmdSettingsEditMoveDown;
        private Command _CmdSettingsEditDelete;
        private Command _CmdSettingsEditAdd;

        private Command _CmdSettingEditRevert;
        private Command _CmdSettingEditApplyClose;
        private Command _CmdSettingEditApply;
        private Command _CmdSettingEditCancel;

        /// <summary>
        /// Read Only, up/down Command buttons for re-ordering the settings parts list.
        /// </summary>
        public Command CmdSettingsEditMoveUp
        {
            get { return _CmdSettingsEditMoveUp; }
        }
        public Command CmdSettingsEditMoveDown
        {
            get { return _CmdSettingsEditMoveDown; }
        }

        /// <summary>
        /// Read Only, delete Command button for removing an item from the settings parts list.
        /// </summary>
        public Command CmdSettingsEditDelete
        {
            get { return _CmdSettingsEditDelete; }
        }

        /// <summary>
        /// Read Only, add Command button for adding an item from the settings parts list.
        /// </summary>
        public Command CmdSettingsEditAdd
        {
            get { return _CmdSettingsEditAdd; }
        }

        public Command CmdSettingEditGetPath
        {
            get { return _CmdSettingEditGetPath; }
        }
        public Command CmdSettingEditFwAdd
        {
            get { return _CmdSettingEditFwAdd; }
        }
        public Command CmdSettingEditFwDelete
        {
            get { return _CmdSettingEditFwDelete; }
        }

        public Command CmdSettingEditRevert
        {
            get { return _CmdSettingEditRevert; }
        }

        public Command CmdSettingEditApplyClose
        {
            get { return _CmdSettingEditApplyClose; }
        }

        public Command CmdSettingEditApply
        {
            get { return _CmdSettingEditApply; }
        }

        public Command CmdSettingEditCancel
        {
            get { return _CmdSettingEditCancel; }
        }

        public bool IsPathValid
        {
            get { return _IsPathValid; }
            set { if(_IsPathValid != value){_IsPathValid = value; NotifyPropertyChanged("IsPathValid");}}
        }

        public bool IsSettingsSupported
        {
            get { return _IsSettingsSupported; }
            set { if (_IsSettingsSupported != value) { _IsSettingsSupported = value; NotifyPropertyChanged("IsSettingsSupported"); } }
        }

        /// <summary>
        /// Read Only, contents for the settings part list.
        /// </summary>
        public ObservableCollection<SettingsPart> SettingList
        {
            // Copies the parts into a new collection on every read, so raising `SettingList` makes
            // the view rebuild its list. Adding to or removing from the returned collection does
            // not change the package.
            get { if (_SettingsChange != null) { return new ObservableCollection<SettingsPart>(_SettingsChange.SettingsParts); } return null; }
        }

        /// <summary>
        /// The settings part item currently selected in the list.
        /// </summary>
        public SettingsPart SelectedSetting
        {
            get { return _SelectedSetting; }
            set
            {
                // Recomputes the button states only when the selection really changes. It raises
                // no `PropertyChanged` of its own.
                if (_SelectedSetting != value)
                {
                    _SelectedSetting = value;
                    UpdateSettingsButtons();
                }
            }
        }

        /// <summary>
        /// This property provides the name of the firmware file as a list.
        /// Use of a list is required to maintain a single pattern with the
        /// binding of the list box view.
        /// </summary>
        public List<string> FirmwareList
        {
            get
            {
                string s;

                // With no package loaded there is nothing to show, so the view gets null rather
                // than an empty list.
                if (_SettingsChange == null)
                {
                    return null;
                }

                s = _SettingsChange.FirmwareUrl;
                if (s == null)
                {
                    return null;
                }

                // An existing local path is shortened to its file name, for example
                // `C:\fw\app.dfu` shows as `app.dfu`. Any other non-null string, such as a path
                // that no longer exists, is shown as it stands.
                if (File.Exists(s))
                {
                    FileInfo fi = new FileInfo(s);
                    return new List<string>() { fi.Name };
                }

                return new List<string>() { s };
            }
        }

        /// <summary>
        /// A null `Uri` opens the window with no package, leaving the user to pick one through
        /// `CmdSettingEditGetPath`.
        /// </summary>
        public EditImageFileView(string Uri)
        {
            //Setup commands that be part of the window when it is opened
            _CmdSettingsEditMoveUp = new Command(ICmdSettingsEditMoveUp, false);
            _CmdSettingsEditMoveDown = new Command(ICmdSettingsEditMoveDown, false);
            _CmdSettingsEditDelete = new Command(ICmdSettingsEditDelete, false);
            _CmdSettingsEditAdd = new Command(ICmdSettingsEditAdd, true);

            _CmdSettingEditGetPath = new Command(CSettingEditGetPath, true);
            _CmdSettingEditFwAdd = new Command(ICmdSettingEditFwAdd, true);
            _CmdSettingEditFwDelete = new Command(ICmdSettingEditFwDelete, false);

            _CmdSettingEditRevert = new Command(ICmdSettingEditRevert, false);
            _CmdSettingEditApplyClose = new Command(ICmdSettingEditApplyClose, true);
            _CmdSettingEditApply = new Command(ICmdSettingEditApply, false);
            _CmdSettingEditCancel = new Command(ICmdSettingEditCancel, true);

            //Begin open with a previous file if one was specified
            if (Uri != null)
            {
                SettingsPackageIo SettingsIO = new SettingsPackageIo(Uri);
                _SettingsChange = new PackageEdit(SettingsIO);
                // An unsupported file is flagged and discarded, and the constructor returns before
                // `IsPathValid` is set, so the window opens in its unsupported state.
                if (!_SettingsChange.ConfigurationSupported(Uri))
                {
                    IsSettingsSupported = false;
                    _SettingsChange = null;
                    return;
                }
                IsPathValid = true;
            }
        }

        /// <summary>
        /// The view-model is both the `DataContext` and the `Content`, so the
        /// `EditSettingsFileWindow` style's template renders it. `Show` is non-modal, so this
        /// returns right away with the open window.
        /// </summary>
        public Window Open()
        {
            _Win = new Window();
            _Win.DataContext = this;
            _Win.Style = (Style)Application.Current.TryFindResource("EditSettingsFileWindow");
            _Win.Content = _Win.DataContext;

            // Firmware and apply buttons are only evaluated when a package is loaded, because
            // `UpdateFirmwareButtons` reads `_SettingsChange` directly.
            if (_SettingsChange != null)
            {
                UpdateFirmwareButtons();
            }

            _Win.Show();
            return _Win;
        }

        void ICmdSettingsEditMoveUp()
        {
            // Moves the selected part one place up. The command is only enabled when the selection
            // is neither the first nor the second part (see `UpdateSettingsButtons`), so the first
            // part never changes place.
            _SettingsChange.UpOne(_SelectedSetting);
            // Raising `SettingList` makes the view fetch a fresh copy in the new order before the
            // buttons are re-evaluated for the selection's new position.
            NotifyPropertyChanged("SettingList");
            UpdateSettingsButtons();
        }

        void ICmdSettingsEditMoveDown()
        {
            _SettingsChange.DownOne(_SelectedSetting);
            NotifyPropertyChanged("SettingList");
            UpdateSettingsButtons();
        }

        void ICmdSettingsEditDelete()
        {
            _SettingsChange.Remove(_SelectedSetting);
            NotifyPropertyChanged("SettingList");
            UpdateSettingsButtons();
        }

        void ICmdSettingsEditAdd()
        {
            // The filter is built as "description|*.extension|all-files description|*.*", with
            // descriptions taken from the current culture's user text.
            ZenteVel.Culture.ICultureSource userText = CultureMng.Get().Factory().GetCulture();
            string settingsDesc = userText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterSettingsName");
            string allFilesDesc = userText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterAllName");

            OpenFileDialog openDialog = new OpenFileDialog(Settings.GetExtension(), settingsDesc + "|*." + Settings.GetExtension()
                + "|" + allFilesDesc + "|*.*");

            string SettingsUri = openDialog.Open();
            if (SettingsUri != null)
            {
                // A non-zero result from `Add` means the file was rejected. The error is shown and
                // the list is left unrefreshed.
                if (_SettingsChange.Add(SettingsUri) != 0)
                {
                    MessageBox.Show("Invalid file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                NotifyPropertyChanged("SettingList");
                UpdateSettingsButtons();
            }
        }

        void CSettingEditGetPath()
        {
            // Only acts while no package is loaded. Once a package has been opened, further
            // invocations do nothing.
            if(_SettingsChange == null)
            {
                string Uri = null;

                //Prompt for the file
                ZenteVel.Culture.ICultureSource userText = CultureMng.Get().Factory().GetCulture();
                string settingsDesc = userText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterSettingsName");
                string imageDesc = userText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterImageName");
                string allFilesDesc = userText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterAllName");
                // Offers settings files, `*.image` files and all files, but anything chosen must
                // still pass `IsSettingsFile` below.
                OpenFileDialog openDialog = new OpenFileDialog(ZenteVel.Setting.Settings.GetExtension(), settingsDesc + "|*." + ZenteVel.Setting.Settings.GetExtension()
                   + "|" + imageDesc + "|*.image"
                   + "|" + allFilesDesc + "|*.*");

                Uri = openDialog.Open();
                if (Uri == null)
                {
                    return; //Cancelled
                }

                // The file type is checked before any package IO is constructed, so a wrong file
                // ends here with a message and no state change.
                if (!SettingsPackageIo.IsSettingsFile(Uri))
                {
                    MessageBox.Show("Not a valid settings file.", "Program Firmware and Settings", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                //Sweet, there is a valid path and a command available to open it.
                SettingsPackageIo SettingsIO = new SettingsPackageIo(Uri);

                _SettingsChange = new PackageEdit(SettingsIO);
                // Same rejection path as the constructor: mark unsupported, drop the edit object
                // and stop before `IsPathValid` or the lists change.
                if (!_SettingsChange.ConfigurationSupported(Uri))
                {
                    IsSettingsSupported = false;
                    _SettingsChange = null;
                    return;
                }
                IsPathValid = true;
                // Both lists are refreshed because a whole new package replaced the empty state.
                NotifyPropertyChanged("SettingList"); //Refresh the settings parts list
                NotifyPropertyChanged("FirmwareList");
                UpdateFirmwareButtons();
            }
        }

        void ICmdSettingEditFwAdd()
        {
            ZenteVel.Culture.ICultureSource userText = CultureMng.Get().Factory().GetCulture();
            string allFilesDesc = userText.GetUserName("com.ralsanix.evlalin.shell.gui.FileFilterAllName");
            // Limits the prompt to `.dfu` firmware files, with an all-files fallback.
            OpenFileDialog openDialog = new OpenFileDialog(".dfu", "Firmware File|*.dfu"
               + "|" + allFilesDesc + "|*.*");

            string FirmwareUri = openDialog.Open();
            if (FirmwareUri != null)
            {
                // A non-zero return means the firmware was refused. The firmware list and buttons
                // are left as they were.
                if (_SettingsChange.AddFirmwarePart(FirmwareUri) != 0)
                {
                    MessageBox.Show("Invalid or incompatible file.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                NotifyPropertyChanged("FirmwareList");
                UpdateFirmwareButtons();
            }
        }

        void ICmdSettingEditFwDelete()
        {
            // Only reachable when `FirmwareUrl` is non-null, since `UpdateFirmwareButtons`
            // disables delete otherwise.
            _SettingsChange.RemoveFirmwarePart();
            NotifyPropertyChanged("FirmwareList");
            UpdateFirmwareButtons();
        }

        void ICmdSettingEditRevert()
        {
            // Discards pending edits, then refreshes both lists and both button groups because
            // either may have changed back.
            _SettingsChange.Revert();
            NotifyPropertyChanged("SettingList");
            UpdateSettingsButtons();

            NotifyPropertyChanged("FirmwareList");
            UpdateFirmwareButtons();
        }

        void ICmdSettingEditApplyClose()
        {
            // Commits only when there are pending changes, and closes the window in both cases.
            if (_SettingsChange != null && _SettingsChange.IsChanged())
            {
                _SettingsChange.Commit();
            }

            _Win.Close();
        }

        void ICmdSettingEditApply()
        {
            // After committing, the lists and buttons are refreshed so apply and revert reflect
            // that nothing is pending.
            _SettingsChange.Commit();
            NotifyPropertyChanged("SettingList");
            UpdateSettingsButtons();

            NotifyPropertyChanged("FirmwareList");
            UpdateFirmwareButtons();
        }

        void ICmdSettingEditCancel()
        {
            // Closes without committing, leaving any edits in `_SettingsChange` uncommitted.
            _Win.Close();
        }

        void UpdateFirmwareButtons()
        {
            if (_SettingsChange.FirmwareUrl == null)
            {
                _CmdSettingEditFwDelete.CanExecute = false;
            }
            else
            {
                _CmdSettingEditFwDelete.CanExecute = true;
            }

            UpdateApply();
        }

        void UpdateSettingsButtons()
        {
            // The first part is fixed: it cannot move up, move down or be deleted. The second
            // cannot move up, because that would displace the first, and the last cannot move
            // down. For example, with parts [A,B,C,D]: A has no actions; B can move down and be
            // deleted; C can do all three; D can move up and be deleted.
            if (_SelectedSetting == null)
            {
                _CmdSettingsEditMoveUp.CanExecute = false;
            }
            else if (_SettingsChange.IsFirst(_SelectedSetting) || _SettingsChange.IsSecond(_SelectedSetting))
            {
                _CmdSettingsEditMoveUp.CanExecute = false;
            }
            else
            {
                _CmdSettingsEditMoveUp.CanExecute = true;
            }

            if (_SelectedSetting == null)
            {
                _CmdSettingsEditMoveDown.CanExecute = false;
            }
            else if (_SettingsChange.IsLast(_SelectedSetting) || _SettingsChange.IsFirst(_SelectedSetting))
            {
                _CmdSettingsEditMoveDown.CanExecute = false;
            }
            else
            {
                _CmdSettingsEditMoveDown.CanExecute = true;
            }

            if (_SelectedSetting == null || _SettingsChange.IsFirst(_SelectedSetting))
            {
                _CmdSettingsEditDelete.CanExecute = false;
            }
            else
            {
                _CmdSettingsEditDelete.CanExecute = true;
            }

            UpdateApply();
        }

        void UpdateApply()
        {
            // Revert needs pending changes and at least one settings part.
            if (_SettingsChange.IsChanged() && _SettingsChange.SettingsParts.Count() > 0)
            {
                _CmdSettingEditRevert.CanExecute = true;
            }
            else
            {
                _CmdSettingEditRevert.CanExecute = false;
            }

            // Both apply commands require a firmware file. Apply-and-close is then always enabled,
            // while apply also needs pending changes. For example, with firmware set and no edits,
            // only apply-and-close is enabled.
            if (_SettingsChange.FirmwareUrl == null)
            {
                _CmdSettingEditApply.CanExecute = false;
                _CmdSettingEditApplyClose.CanExecute = false;
            }
            else
            {
                _CmdSettingEditApplyClose.CanExecute = true;
                if (_SettingsChange.IsChanged())
                {
                    _CmdSettingEditApply.CanExecute = true;
                }
                else
                {
                    _CmdSettingEditApply.CanExecute = false;
                }
            }
        }
    }
}
