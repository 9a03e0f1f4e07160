/*
 * Adds an optional checkbox to the numeric setting item, and the checked state stands for a
 * special stored value. When the setting source supplies a checked value, GetLowLevelData writes
 * that value instead of the number while the box is checked. Update(byte[]) reverses this: it
 * checks the box when the device bytes equal that value. Dictionary export adds a "Disabled" flag,
 * and Update(SetInfo) reads it back. GetVal, SetVal and ChangeValue send evaluation properties and
 * the "Disabled" string through the checkbox, so the number and the checked state change together.
 */
using System;
using System.Globalization;

using ZenteVel.DataHandlers;
using ZenteVel.Utility;
using ZenteVel.Setting;
using ZenteVel.Memory;
using ZenteVel.Units;

using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigMng;
using Setting = ZenteVel.Setting;
using Evaluation = ZenteVel.ConfigSettings.Evaluation;


namespace EvlaLinConfigurator.UiCore
{
    public class SettingNumber : SettingNumberBase, ISettingInit, ISettingsGetDictionary, IActChangeUnitSystem, ISetVal
    {

        /// <summary>
        /// Hides the base SetSrc with a stricter cast, so the source passed to Init must be a
        /// SetNumUtility or the cast throws InvalidCastException.
        /// </summary>
        public new SetNumUtility SetSrc
        {
            get { return (SetNumUtility)_SetSrc; }
        }

        public bool CheckBoxVisibility
        {
            get 
            {
                if (SetSrc.ShowCheckbox())
                {
                    return true;
                }
                return false;
            }
        }

        public string CheckBoxText
        {
            get 
            {
                // A null key means the checkbox has no label, and the binding receives null
                // instead of a looked-up name.
                string key = SetSrc.GetChkTextKey();
                if (key != null)
                {
                    return _Host.UiCulture.CultureSource.GetUserName(key);
                }
                return null;
            }
        }
        bool _Checked;
        public bool Checked
        {
            get
            {
                return _Checked;
            }
            set
            {
                // Only a real change notifies the binding and the host, so setting the same state
                // again raises nothing.
                if (value != _Checked)
                {
                    _Checked = value;
                    NotifyPropertyChanged("Checked");
                    Host.ChangeNotification(this);
                }
            }
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            // Assigned to the field rather than the property, so initialisation does not report a
            // change to the host; the notifications below refresh the bindings instead.
            _Checked = SetSrc.GetDefaultIsChecked();
            NotifyPropertyChanged("CheckBoxVisibility");
            NotifyPropertyChanged("CheckBoxText");
            NotifyPropertyChanged("Checked");

        }

        public override Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            String spec_val = SetSrc.GetCheckboxCheckedValue();
            // While checked, and when a special value exists, that value is parsed with the
            // invariant culture as an integer and written instead of Value. For example, "255" is
            // written as the bytes ConvertToByteArray gives for 255, and the number is ignored.
            // Otherwise the base gain and offset conversion of Value runs.
            if ((spec_val != null) && Checked)
            {
                return new Tuple<byte[], byte[]>(General.ConvertToByteArray(Convert.ToInt32(spec_val, new CultureInfo(string.Empty))), null);
            }

            return base.GetLowLevelData(WriteData);
        }
        #region ConfigSettings_Interfaces

        public override void GetSettingsDictionary(Setting.ISettingsPopulate Populator)
        {
            string unit = _InternalUnits;
            if (unit == null)
            {
                unit = "";
            }

            System.Collections.Generic.Dictionary<string, string> Info = new System.Collections.Generic.Dictionary<string, string>(4);

            Info.Add("Key", Key);

            Info.Add("Value", Value.ToString(new CultureInfo(string.Empty)));

            Info.Add("Unit", unit);

            // Stored as lowercase "true" or "false", which Update(SetInfo) compares
            // case-insensitively when the settings are loaded again.
            Info.Add("Disabled", Checked.ToString(new CultureInfo(string.Empty)).ToLowerInvariant());

            Populator.AddSetting(Key, Info);
        }
        #endregion

        public override void Update(byte[] Data)
        {
            String spec_val = SetSrc.GetCheckboxCheckedValue();
            // The device bytes are read as an unsigned integer and compared with the special value
            // as a double. On a match the box is checked and the number resets to its default, so
            // the hidden number stays defined while checked. Any other bytes uncheck the box and
            // go through the base gain, offset and tick validation.
            if ((spec_val != null) && (Convert.ToDouble(spec_val, new CultureInfo(string.Empty)) == Numbers.BytesToUInt(Data)))
            {
                Checked = true;
                Value = SetSrc.GetSettingNumberDefaultValue();

                //Update display value based on current unit system and value for Value and Units properties (notify property changed)
                UpdateUserValue();
            }
            else
            {
                Checked = false;
                base.Update(Data);
            }
        }

        protected override void UpdateDefaults()
        {
            Value = SetSrc.GetSettingNumberDefaultValue();
            // Restores both the number and the default checked state, so a device or file value
            // that the base Update rejects resets the checkbox as well.
            Checked = SetSrc.GetDefaultIsChecked();
        }

        public override void Update(SetInfo Data, Setting.Settings FullSettingsData)
        {
            if (Data.IsEmpty)
            {
                return;
            }

            String disabled_info = Data["Disabled"];
            // A null flag is treated like "false", so entries saved without a "Disabled" key take
            // the plain numeric path.
            if((disabled_info != null) && disabled_info.Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                Value = SetSrc.GetSettingNumberDefaultValue();

                // The box is checked only if a special value exists to write; without one, the
                // flag just resets the number to its default and leaves the box unchecked.
                if (SetSrc.GetCheckboxCheckedValue() != null)
                {
                    Checked = true;
                }
                else
                {
                    Checked = false;
                }
                UpdateUserValue();
                return;
            }
            else
            {
                Checked = false;
                base.Update(Data, FullSettingsData);
            }
        }

        public override Val GetVal(Evaluation.PropertyId Property)
        {
            switch (Property)
            {
                case Evaluation.PropertyId.Standard_IsDefaulted:
                    // When the box is shown and checked by default, "defaulted" means "currently
                    // checked" instead of the base comparison with the default number.
                    if (SetSrc.ShowCheckbox() && SetSrc.GetDefaultIsChecked())
                    {
                        return new BoolVal(_Checked);
                    }
                    else
                    {
                        return base.GetVal(Property);
                    }

                case Evaluation.PropertyId.Standard_Value:
                    // While checked, Standard_Value reports boolean true instead of a DoubleVal of
                    // the number.
                    if (_Checked == true)
                    {
                        return new BoolVal(true);
                    }
                    else
                    {
                        return base.GetVal(Property);
                    }

                case Evaluation.PropertyId.Standard_IsDisabled:
                    decimal? disabled_value = SetSrc.GetDisabledValue();
                    // A disabled value of -1 means disabling is expressed by the checkbox, so
                    // IsDisabled mirrors Checked. Any other disabled value falls back to the base
                    // comparison of _Value with it.
                    if ((disabled_value != null) && disabled_value == (decimal)-1)
                    {
                        return new BoolVal(Checked);
                    }
                    else
                    {
                        return base.GetVal(Property);
                    }
                default:
                    //get the value from the base class
                    return base.GetVal(Property);
            }
        }

        public override bool SetVal(Evaluation.PropertyId prop, Val value)
        {
            switch (prop)
            {
                case Evaluation.PropertyId.Standard_Value:
                    // Uses this class's ChangeValue, so the string "Disabled" checks the box
                    // instead of being parsed as a number.
                    return ((value != null) && (value.ValueType == ValType.String) && ChangeValue((string)value.ValueObj));

                case Evaluation.PropertyId.Command_Standard_Disable: //Check Enable checkbox
                    decimal? disabled_value = SetSrc.GetDisabledValue();
                    bool datachanged = false;

                    if (disabled_value != null)
                    {
                        // A disabled value of -1 checks the box. Any other disabled value is
                        // written as the number itself and unchecks the box. The method returns
                        // true only when something changed, and a null disabled value leaves
                        // everything as it was.
                        if (disabled_value == (decimal)-1)
                        {
                            if (!_Checked)
                            {
                                Checked = true;
                                datachanged = true;
                            }
                        }
                        else
                        {
                            //Check if the value is different than the value of the disabled option.
                            if (_Value != disabled_value)
                            {
                                //It is. Uncheck Value checkbox, if it is, and re-set it to contain it's value.
                                UpdateInternalValue(disabled_value.ToString());
                                this.Checked = false;
                                datachanged = true;
                            }
                        }
                    }
                    return datachanged;
                default:
                    //use base class
                    return base.SetVal(prop, value);
            }
        }

        protected override bool ChangeValue(string value)
        {
            bool changed = false;

            // "Disabled" checks the box without touching the number. Any other text unchecks the
            // box and then goes through base parsing. For example, "12" while checked unchecks the
            // box (changed becomes true) and then sets 12 if it lies on a tick.
            if (value == "Disabled")
            {
                if (!Checked)
                {
                    Checked = true;
                    changed = true;
                }
            }
            else
            {
                if (Checked)
                {
                    Checked = false;
                    changed = true;
                }

                if (base.ChangeValue(value))
                {
                    changed = true;
                }
            }

            return changed;
        }
    }
}
