/*
 * Holds the user's unit-system choice as an option key and maps it to unit names and a UnitSystem.
 * Until a value is set in this run, the choice is read from the common app setting. Setting a new
 * value notifies UnitCoordinator and then saves the setting. GetUnit and GetUnitSystem both read
 * SelectedUnitType, so an unknown or missing key leaves units unchanged and gives
 * UnitSystem.Default.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Units;

namespace EvlaLinConfigurator.Main
{
    public static class UnitTypeChooser
    {
        private static string _SelectedUnitTypeKey;

        public static string SelectedUnitType
        {
            get
            {
                // A null cache means nothing was set this run. The stored setting is then read on
                // every access rather than cached.
                if (_SelectedUnitTypeKey == null)
                {
                    return Configurator.GetCommonAppSettingKeyValue("OptionsMenu_UnitSelection");
                }
                return _SelectedUnitTypeKey;
            }
            set
            {
                // Assigning the current value does nothing, so there is no notification and no
                // save.
                if (value != _SelectedUnitTypeKey)
                {
                    _SelectedUnitTypeKey = value;
                    UnitCoordinator.UserUnitChanged(GetUserUnitSystem(_SelectedUnitTypeKey), "ca_pririlio_userOptions_unitSystem");
                    Configurator.SetCommonAppSetting("OptionsMenu_UnitSelection", value);
                }
            }
        }

        /// <summary>
        /// With the Imperial key, for example, the unit is replaced by its US equivalent. With the
        /// LetConfigDecide key or any unknown key, it is returned unchanged.
        /// </summary>
        public static string GetUnit(string CurrentUnit)
        {
            if (SelectedUnitType == "OptMenu_Units_LetConfigDecide")
            {
                return CurrentUnit;
            }
            if (SelectedUnitType == "OptMenu_Units_Imperial")
            {
                return UnitConverter.GetUsEquivalent(CurrentUnit);
            }
            if (SelectedUnitType == "OptMenu_Units_Metric")
            {
                return UnitConverter.GetMetricEquivalent(CurrentUnit);
            }
            return CurrentUnit;
        }

        public static UnitSystem GetUnitSystem()
        {
            return GetUserUnitSystem(SelectedUnitType);
        }

        public static List<string> Get_SelectUnit_Options()
        {
            List<string> Options = new List<string>();
            string Setting = Configurator.GetCommonAppSettingKeyValue("OptionsMenu_UnitOptions");
            if (Setting != null)
            {
                // A setting such as "a, b" yields "a" and "b" after trimming. An empty setting
                // yields a single empty entry.
                foreach (string Option in Setting.Split(','))
                {
                    Options.Add(Option.Trim());
                }
            }
            else
            {
                // A placeholder entry is returned so the caller never gets an empty list when the
                // setting is missing.
                Options.Add("Error: entries not found");
            }
            return Options;
        }

        private static UnitSystem GetUserUnitSystem(string Unit)
        {
            if (Unit == "OptMenu_Units_LetConfigDecide")
            {
                return UnitSystem.Default;
            }
            if (Unit == "OptMenu_Units_Imperial")
            {
                return UnitSystem.US;
            }
            if (Unit == "OptMenu_Units_Metric")
            {
                return UnitSystem.Metric;
            }
            return UnitSystem.Default;
        }
    }
}
