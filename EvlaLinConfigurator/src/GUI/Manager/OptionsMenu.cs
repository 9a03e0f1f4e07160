using System.Collections.Generic;
using ZenteVel.GUI;
using EvlaLinConfigurator.ExternalLibs.AppAssoc;
using EvlaLinConfigurator.Main;
using ZenteVel.Package.Manifest;

namespace EvlaLinConfigurator.GUI.Manager
{
    /// <summary>
    /// The user's options, kept in the common application settings under "OptionsMenu_*": reset
    /// the controller after a store, set its clock on a store, close the progress popup after a
    /// successful read, and the unit system of the settings views. One shared instance.
    /// </summary>
    public class OptionsMenu : ViewBase
    {
        private static OptionsMenu _Singleton;

        public static OptionsMenu Create()
        {
            if (_Singleton == null)
            {
                _Singleton = new OptionsMenu();
            }
            return _Singleton;
        }

        private readonly Command _CFileAssociations;

        private OptionsMenu()
        {
            _CFileAssociations = new Command(CmdFileAssociations, true);
        }

        /// <summary>
        /// Reset the controller after settings are stored, so that it runs with them (on unless
        /// the user turned it off).
        /// </summary>
        public bool ResetAfterStore
        {
            get { return GetOption("OptionsMenu_ResetAfterStore", true); }
            set { SetOption("OptionsMenu_ResetAfterStore", value, nameof(ResetAfterStore)); }
        }

        /// <summary>
        /// Set the controller's date and time from the computer before settings are stored (on
        /// unless the user turned it off).
        /// </summary>
        public bool StoreDateTime
        {
            get { return GetOption("OptionsMenu_StoreDateTime", true); }
            set { SetOption("OptionsMenu_StoreDateTime", value, nameof(StoreDateTime)); }
        }

        /// <summary>
        /// Close the progress popup of a read that succeeded (off unless the user turned it on).
        /// </summary>
        public bool CloseProgressOnSuccessRead
        {
            get { return GetOption("OptionsMenu_CloseProgressOnSuccessRead", false); }
            set { SetOption("OptionsMenu_CloseProgressOnSuccessRead", value, nameof(CloseProgressOnSuccessRead)); }
        }

        /// <summary>
        /// The unit systems offered ("OptionsMenu_UnitOptions").
        /// </summary>
        public List<string> UnitOptions
        {
            get { return UnitTypeChooser.Get_SelectUnit_Options(); }
        }

        public string SelectedUnitType
        {
            get { return UnitTypeChooser.SelectedUnitType; }
            set
            {
                UnitTypeChooser.SelectedUnitType = value;
                NotifyPropertyChanged(nameof(SelectedUnitType));
            }
        }

        /// <summary>
        /// The languages of the loaded packages' translations.
        /// </summary>
        public List<string> Languages
        {
            get { return ConfigManifestMng.Get().GetCultureTypes(); }
        }

        /// <summary>
        /// The language of the names in the settings tabs opened from now on ("CultureSelection").
        /// </summary>
        public string SelectedLanguage
        {
            get { return Configurator.GetCommonAppSettingKeyValue("CultureSelection"); }
            set
            {
                Configurator.SetCommonAppSetting("CultureSelection", value);
                NotifyPropertyChanged(nameof(SelectedLanguage));
            }
        }

        /// <summary>
        /// Opens the system's dialog where the user picks the file types this program opens.
        /// </summary>
        public Command CFileAssociations
        {
            get { return _CFileAssociations; }
        }

        private void CmdFileAssociations()
        {
            new ApplicationAssociationRegistrationUI().LaunchAdvancedAssociationUI("EvlaLinConfigurator");
        }

        /// <summary>
        /// A missing or unreadable value gives the default.
        /// </summary>
        private static bool GetOption(string Key, bool Default)
        {
            bool Value;
            return bool.TryParse(Configurator.GetCommonAppSettingKeyValue(Key), out Value) ? Value : Default;
        }

        private void SetOption(string Key, bool Value, string PropertyName)
        {
            Configurator.SetCommonAppSetting(Key, Value.ToString());
            NotifyPropertyChanged(PropertyName);
        }
    }
}
