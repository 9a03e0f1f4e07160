/*
 * Presents a numeric configuration value in the user's units while storing it in internal units,
 * limited to ticks defined by the source's entries. Text in UserValue goes to UpdateInternalValue,
 * which parses it, converts units, checks range and tick, then commits Value or records an invalid
 * value with an error. UpdateUserValue formats in the other direction. Device bytes and saved
 * dictionaries enter through the Update overloads, which fall back to UpdateDefaults on invalid
 * input. While _IsInvalidValueSet is set, the rejected value is displayed, and focus or
 * display-index changes snap it to a tick.
 */
using System;
using System.Globalization;

using ZenteVel.DataHandlers;
using System.Windows;
using System.Windows.Media;
using ZenteVel.Utility;
using ZenteVel.Setting;
using ZenteVel.Memory;
using ZenteVel.Units;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Number;
using ZenteVel.ConfigSettings.Settings.Number.Errors;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigMng;
using EvlaLinConfigurator.Utility;
using EvlaLinConfigurator.Main;
using Setting = ZenteVel.Setting;
using Evaluation = ZenteVel.ConfigSettings.Evaluation;



namespace EvlaLinConfigurator.UiCore
{
    public class SettingNumberBase : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IActChangeUnitSystem, ZenteVel.ConfigSettings.Evaluation.IGetVal, ISetVal
    {
        /// <summary>
        /// Casts the shared source field; the source passed to Init must derive from
        /// SetNumUtilityBase, or every access throws InvalidCastException.
        /// </summary>
        public new SetNumUtilityBase SetSrc
        {
            get { return (SetNumUtilityBase)_SetSrc; }
        }


        #region Value
        /// <summary>
        /// Formatted text in UserUnits. UpdateUserValue writes this field directly, so reformatting
        /// does not trigger another parse through the setter.
        /// </summary>
        string _UserValue;
        public string UserValue
        {
            get
            {
                return _UserValue;
            }
            set
            {
                // Only a changed string is parsed. Parsing may leave Value as it was and set Error
                // instead, while the text keeps the user's entry.
                if (value != _UserValue)
                {
                    _UserValue = value;

                    //Report value change
                    NotifyPropertyChanged("UserValue");

                    //Value has changed, Calculate and update internal value (_Value).
                    UpdateInternalValue(value);
                }
            }
        }

        protected decimal _Value;
        internal decimal Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Any assignment clears the invalid state and the error, even when the number is
                // unchanged. The host is notified only when the number actually differs.
                _IsInvalidValueSet = false;
                _error = null;
                NotifyPropertyChanged("Error");
                if (value != _Value)
                {
                    _Value = value;
                    NotifyPropertyChanged("CurrentTicks");
                    Host.ChangeNotification(this);
                }
            }
        }
        #endregion Value

        #region InvalidValue
        /// <summary>
        /// The rejected entry in internal units (or the previous Value when the text was not a
        /// number), kept so that GetUserValue can show it again.
        /// </summary>
        decimal _InvalidValue;
        bool _IsInvalidValueSet;

        internal decimal InvalidValue
        {
            get
            {
                return _InvalidValue;
            }
            set
            {
                _InvalidValue = value;
                NotifyPropertyChanged("Error");
            }
        }

        #endregion InvalidValue

        #region Units
        string _UserUnits;
        public string UserUnits
        {
            get
            {
                return _UserUnits;
            }
            set
            {
                _UserUnits = value;
                NotifyPropertyChanged("UserUnits");

                // Notify widget that the value has been changed to notify the change of the unit.
                NotifyPropertyChanged("Value");

                //notify for change in the textbox width
                NotifyPropertyChanged("TextBoxWidth");

                //notify for change in the user value.
                NotifyPropertyChanged("UserValue");
            }
        }

        /// <summary>
        /// Units in which _Value is held, taken from the source and switched by
        /// ChangeInternalUnitSystem. Null means unitless, which skips every conversion.
        /// </summary>
        protected string _InternalUnits;
        public string InternalUnits
        {
            get
            {
                return _InternalUnits;
            }
        }
        #endregion Units

        #region MMI

        /// <summary>
        /// Padding added to the wider measured text width in TextBoxWidth.
        /// </summary>
        const int TEXTBOX_ADDITIONAL_WIDTH = 14;

        public int CurrentTicks
        {
            get
            {
                // Tick index of the committed value. GetTickFromValue's success flag is ignored
                // here, so an off-tick value returns whatever index the helper outputs.
                MmiEntry[] mmi_def = SetSrc.GetMmiEntries();

                int result;
                IntervalTicks.GetTickFromValue(_Value, ref mmi_def, out result);

                return result;
            }
            set
            {
                MmiEntry[] mmi_def = SetSrc.GetMmiEntries();

                // Commits the value of the given tick and then reformats the user text, because
                // the Value setter alone does not refresh UserValue.
                Value = IntervalTicks.GetValueFromTick(value, ref mmi_def);
                UpdateUserValue();
            }
        }

        public string MaxTicks
        {
            get
            {
                return GetNumberOfMmiTicks().ToString();
            }
        }

        public double TextBoxWidth
        {
            get
            {
                string UserVal;
                string InternalVal;
                MmiEntry[] mmi_def = SetSrc.GetMmiEntries();

                // With no entries the width is zero; otherwise it is sized for the largest allowed
                // value, the Max of the last entry.
                if (mmi_def == null)
                {
                    return 0;
                }

                decimal maxValue = mmi_def[mmi_def.Length - 1].Max;
                int maxValueDecimals = 0;

                //get precision
                string format = SetSrc.GetFormatString();
                // Decimals are the characters after the first '.' in the format string: "0.00"
                // gives 2, so samples are formatted as "N2". A format without a dot, or no format,
                // gives 0.
                if (format != null)
                {
                    string[] strs = format.Split(new char[] { '.' });
                    if (strs.Length > 1)
                    {
                        maxValueDecimals = strs[1].Length;
                    }
                }


                // With units, the maximum is measured in both user and internal units, and the
                // wider width plus padding is returned. Unitless settings measure an empty
                // internal string, so the user string decides.
                if (this.InternalUnits != null)
                {
                    double UserMaxValue;
                    UnitConverter.ConvertUnits(Convert.ToDouble(maxValue), _InternalUnits, _UserUnits, out UserMaxValue);
                    UserVal = UserMaxValue.ToString("N" + maxValueDecimals.ToString());
                    InternalVal = maxValue.ToString("N" + maxValueDecimals.ToString());
                }
                else
                {
                    UserVal = maxValue.ToString("N" + maxValueDecimals.ToString());
                    InternalVal = "";
                }

                Size sizeUserMaxValue = EvlaLinConfigurator.Utility.General.MeasureText(UserVal, new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 12);
                Size sizeInternalMaxValue = EvlaLinConfigurator.Utility.General.MeasureText(InternalVal, new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal, 12);

                //get the biggest between the two and return that plus and offset
                if (sizeUserMaxValue.Width >= sizeInternalMaxValue.Width)
                {
                    return sizeUserMaxValue.Width + TEXTBOX_ADDITIONAL_WIDTH;
                }
                return sizeInternalMaxValue.Width + TEXTBOX_ADDITIONAL_WIDTH;
            }
        }

        /// <summary>
        /// Finds the tick of the displayed value (the rejected one, if set) and returns the value
        /// of the following tick. This serves both as the suggested correction in errors and as the
        /// step-up target.
        /// </summary>
        internal decimal GetValueOfTheNextTick()
        {
            MmiEntry[] mmi_def = SetSrc.GetMmiEntries();
            int CurTick;
            IntervalTicks.GetTickFromValue(GetUserValue(), ref mmi_def, out CurTick);
            CurTick++;
            return IntervalTicks.GetValueFromTick(CurTick, ref mmi_def);
        }

        internal void GotoNextQuantity()
        {
            Value = GetValueOfTheNextTick();
            UpdateUserValue();
        }

        internal void GotoPreviousQuantity()
        {
            MmiEntry[] mmi_def = SetSrc.GetMmiEntries();
            int CurTick;
            // Steps back only when the displayed value lies on a tick; otherwise the index the
            // helper outputs is used without decrementing.
            if (IntervalTicks.GetTickFromValue(GetUserValue(), ref mmi_def, out CurTick))
            {
                CurTick--;
            }
            Value = IntervalTicks.GetValueFromTick(CurTick, ref mmi_def);
            UpdateUserValue();
        }

        public override bool ChangeDisplayIndex(string NewIndex)
        {
            if (NewIndex != DisplayIndex)
            {
                // Init resets Value to the default, so the current value is saved first and
                // entered again as user text. If it fails validation under the new entries, the
                // value steps back from the rejected one.
                decimal working = Value;
                DisplayIndex = NewIndex;
                SetSrc.UpdateDisplayIndex(NewIndex);
                this.Init(Host, Parent, SetSrc);
                UserValue = Convert.ToString(CalculateUserValueFromGivenValue(working));
                if (_IsInvalidValueSet)
                {
                    GotoPreviousQuantity();
                }

                Host.ChangeNotification(this);
                return true;
            }
            return false;
        }

        #endregion MMI

        int GetNumberOfMmiTicks()
        {
            MmiEntry[] mmi_def = SetSrc.GetMmiEntries();
            return IntervalTicks.GetNumberOfMmiTicks(ref mmi_def);
        }

        //return the value to be shown to the user, in the current unit system
        decimal GetUserValue()
        {
            if (_IsInvalidValueSet)
            {
                //value wasn't valid. Show the invalid value, so that the user can try again
                return _InvalidValue;
            }

            return Value;
        }

        // Gets the value to display based on the given value and unit system
        decimal CalculateUserValueFromGivenValue(decimal givenValue)
        {
            //change value back to user unit system
            decimal UserValue;

            // Converts only when internal and user units differ and the setting has units;
            // otherwise the value is returned unchanged.
            if ((_InternalUnits != _UserUnits) && (_InternalUnits != null))
            {
                double Num;
                UnitConverter.ConvertUnits(Convert.ToDouble(givenValue), _InternalUnits, _UserUnits, out Num);
                UserValue = Convert.ToDecimal(Num);
            }
            else
            {
                UserValue = givenValue;
            }

            return UserValue;
        }

        #region Errors

        ZenteVel.ConfigSettings.Settings.Number.Errors.ISettingError _error;
        public ZenteVel.ConfigSettings.Settings.Number.Errors.ISettingError Error
        {
            get { return _error; }
        }

        #endregion Errors

        /// <summary>
        /// Formats with the source's format string in the current culture. While an invalid value
        /// is pending, the rejected value is shown instead of Value.
        /// </summary>
        protected void UpdateUserValue() //updates the _UserValue, using the internal value and the _UserUnits
        {
            //recalculate _UserValue
            _UserValue = CalculateUserValueFromGivenValue(GetUserValue()).ToString(SetSrc.GetFormatString(), CultureInfo.CurrentCulture);

            //report changes
            this.NotifyPropertyChanged("UserValue");
            this.NotifyPropertyChanged("Error");
        }

        /// <summary>
        /// Parses in the current culture, converts user units to internal, then checks the first
        /// entry's Min, the last entry's Max and tick membership. Each failure stores the offending
        /// value, builds an error whose suggested value is in user units, and leaves Value
        /// untouched. For example, with entries spanning 0 to 100, input 150 stores 150 and raises
        /// a high error citing 100. On success Value is assigned, which clears the flag.
        /// </summary>
        protected void UpdateInternalValue(string value)
        {
            decimal CalcValue = _Value;

            //check if it is a valid number
            double Num;
            // "NaN" is rejected explicitly because double.TryParse accepts the culture's NaN
            // symbol.
            if ((!double.TryParse(value, out Num)) || Double.IsNaN(Num))
            {
                _IsInvalidValueSet = true;
                InvalidValue = _Value;
                _error = new SetNumNotANumberError(CalculateUserValueFromGivenValue(GetValueOfTheNextTick()), _Host.UiCulture?.CultureSource, SetSrc.GetFormatString());
                NotifyPropertyChanged("Error");
                return;
            }

            //check if it is allowed by the mmi
            if ((UserUnits != _InternalUnits) && (_InternalUnits != null))
            {
                double VerNum;
                UnitConverter.ConvertUnits(Num, _UserUnits, _InternalUnits, out VerNum);
                CalcValue = Convert.ToDecimal(VerNum);
            }
            else
            {
                CalcValue = Convert.ToDecimal(Num);
            }

            MmiEntry[] mmi_def = SetSrc.GetMmiEntries();

            // Requires at least one entry; the bounds come from the first and last entries, which
            // assumes the entries are ordered.
            if (CalcValue < mmi_def[0].Min)
            {
                _IsInvalidValueSet = true;
                InvalidValue = CalcValue;
                _error = new SetNumOutOfRangeLowError(CalculateUserValueFromGivenValue(mmi_def[0].Min), _Host.UiCulture?.CultureSource, SetSrc.GetFormatString());
                NotifyPropertyChanged("Error");
                return;
            }

            if (CalcValue > mmi_def[mmi_def.Length - 1].Max)
            {
                _IsInvalidValueSet = true;
                InvalidValue = CalcValue;
                _error = new SetNumOutOfRangeHighError(CalculateUserValueFromGivenValue(mmi_def[mmi_def.Length - 1].Max), _Host.UiCulture?.CultureSource, SetSrc.GetFormatString());
                NotifyPropertyChanged("Error");
                return;
            }

            int Tick;
            // In range but between ticks: the value is rejected in the same way, and the next tick
            // is suggested.
            if (!IntervalTicks.GetTickFromValue(CalcValue, ref mmi_def, out Tick))
            {
                _IsInvalidValueSet = true;
                InvalidValue = CalcValue;
                _error = new SetNumNotOnTickWarn(CalculateUserValueFromGivenValue(GetValueOfTheNextTick()), _Host.UiCulture?.CultureSource, SetSrc.GetFormatString());
                NotifyPropertyChanged("Error");
                return;
            }

            //success
            _IsInvalidValueSet = false;
            _error = null;

            Value = CalcValue;
        }

        /// <summary>
        /// Validity is tick membership alone. The Update paths and ChangeValue call this with
        /// values already in internal units, so no conversion happens here.
        /// </summary>
        bool IsValidNumber(decimal Num)
        {
            int Tick;
            MmiEntry[] mmi_def = SetSrc.GetMmiEntries();
            return IntervalTicks.GetTickFromValue(Num, ref mmi_def, out Tick);
        }

        /// <summary>
        /// Saved units must equal the internal units exactly; null and "" count as the same. For
        /// example, a null internal unit accepts "" but rejects any named unit.
        /// </summary>
        bool IsValidUnits(string Units)
        {
            if ((InternalUnits == null) || (InternalUnits == ""))
            {
                if ((Units == null) || (Units == ""))
                {
                    return true;
                }
                return false;
            }
            else
            {
                if (InternalUnits == Units)
                {
                    return true;
                }
                return false;
            }
        }

        bool? _IsFocused = false;
        public bool? EntryIsFocused
        {
            get
            {
                return _IsFocused;
            }
            set
            {
                _IsFocused = value;
                // Any focus change while an invalid value is pending snaps to the tick after the
                // rejected value.
                if (_IsInvalidValueSet)
                {
                    GotoNextQuantity();
                }
            }
        }

        #region ConfigSettings_Interfaces

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);

            //Default Internal values
            Value = SetSrc.GetSettingNumberDefaultValue();
            // Order matters: the default Value and the internal units must be set before
            // UpdateUserValue formats them. User units start equal to the internal units and are
            // then mapped to the current unit system's equivalent.
            _InternalUnits = SetSrc.GetSettingNumberInternalUnits();

            _UserUnits = _InternalUnits;
            UserUnits = UnitConverter.GetEquivalent(UnitTypeChooser.GetUnitSystem(), _UserUnits, _UserUnits);

            //Calculate user values based on default
            UpdateUserValue();

            //notify for change in the textbox width
            NotifyPropertyChanged("TextBoxWidth");

            // Notify that the units have changed
            NotifyPropertyChanged("UserUnits");

            //notify for changes in the max and current ticks (it is unknown if they have changed, but notify anyway)
            NotifyPropertyChanged("MaxTicks");
            NotifyPropertyChanged("CurrentTicks");
        }

        public virtual bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }

        public virtual Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            byte[] NewData;
            double num = Convert.ToDouble(Value);
            Double Gain = Convert.ToDouble(SetSrc.GetGain(), new CultureInfo(string.Empty));
            Double Offset = Convert.ToDouble(SetSrc.GetOffset(), new CultureInfo(string.Empty));
            Int32 NumOfDecs = SetSrc.GetNumOfDecimals();
            // Reverses the read scaling: raw = (value − offset) / gain, rounded to NumOfDecimals
            // away from zero. For example, value 25, offset 5 and gain 0.5 give 40.
            num = Math.Round(((num - Offset) / Gain), NumOfDecs, MidpointRounding.AwayFromZero);

            IDataHandler DataHandler = SetSrc.GetDataHandler();
            if (DataHandler != null)
            {
                NewData = ValConvert.ToByteArray(DataHandler.ConvertBack(null, _Host.GetIFindControl(), new DoubleVal(num)));
            }
            else
            {
                // Without a data handler, Convert.ToInt32 rounds any remaining fraction to the
                // nearest even integer before packing.
                NewData = ZenteVel.Utility.General.ConvertToByteArray(Convert.ToInt32(num));
            }

            return new Tuple<byte[], byte[]>(NewData, null);
        }
        /// <summary>
        /// Value is written with the invariant culture and in internal units, so Update(SetInfo)
        /// reads it back regardless of the user's locale. Null units become "".
        /// </summary>
        public virtual void GetSettingsDictionary(Setting.ISettingsPopulate Populator)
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

            Populator.AddSetting(Key, Info);
        }

        public virtual bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(_RwType);
        }

        public virtual void Update(byte[] Data)
        {
            Double num;

            //Convert from byte array
            IDataHandler DataHandler = SetSrc.GetDataHandler();
            if (DataHandler != null)
            {
                num = ValConvert.ToDouble(DataHandler.Convert(null, _Host.GetIFindControl(), new ByteArrayVal(Data)));
            }
            else
            {
                num = Numbers.BytesToUInt(Data);
            }

            // Round it
            Double Gain = Convert.ToDouble(SetSrc.GetGain(), new CultureInfo(string.Empty));
            Double Offset = Convert.ToDouble(SetSrc.GetOffset(), new CultureInfo(string.Empty));
            Int32 NumOfDecs = SetSrc.GetNumOfDecimals();
            // Applies the scaling: value = raw × gain + offset, rounded away from zero. For
            // example, raw 40, gain 0.5 and offset 5 give 25. An off-tick result restores the
            // defaults instead of being stored.
            num = Math.Round(((num * Gain) + Offset), NumOfDecs, MidpointRounding.AwayFromZero);

            if (!IsValidNumber(Convert.ToDecimal(num)))
            {
                UpdateDefaults();
            }
            else
            {
                Value = Convert.ToDecimal(num);
            }

            //Update display value based on current unit system and value for Value and Units properties (notify value change event)
            UpdateUserValue();
        }

        /// <summary>
        /// Virtual so that subclasses can reset their own state together with the number.
        /// </summary>
        protected virtual void UpdateDefaults()
        {
            Value = SetSrc.GetSettingNumberDefaultValue();
        }

        public virtual void Update(SetInfo Data, Setting.Settings FullSettingsData)
        {
            if (Data.IsEmpty)
            {
                 return;
            }

            // Parsed with the invariant culture, matching GetSettingsDictionary. A unit that
            // differs from the current internal units is not converted: it restores the defaults.
            decimal NewValue = Convert.ToDecimal(Data["Value"], new CultureInfo(string.Empty));
            if ((!IsValidUnits(Data["Unit"])) || (!IsValidNumber(NewValue)))
            {
                UpdateDefaults();
            }
            else
            {
                Value = NewValue;
            }
            
            //Update display value based on current unit system and value for Value and Units properties (notify value change event)
            UpdateUserValue();
        }

        #endregion ConfigSettings_Interfaces []

        public bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert)
        {
            // Maps the internal units to their equivalent in the given system. With DoConvert, the
            // stored value is converted and entered again through UpdateInternalValue, so an
            // off-tick result is rejected with an error instead of being stored. User units are
            // then derived again from the global unit system. The method returns true only when
            // the internal units changed.
            string NewUnits = UnitConverter.GetEquivalent(System, _InternalUnits, SetSrc.GetSettingNumberInternalUnits());
            if (_InternalUnits != NewUnits)
            {

                if (DoConvert)
                {
                    //Convert Local Info
                    double Val;
                    UnitConverter.ConvertUnits(Convert.ToDouble(_Value), _InternalUnits, NewUnits, out Val);
                    _InternalUnits = NewUnits;
                    this.UpdateInternalValue(CalculateUserValueFromGivenValue(Convert.ToDecimal(Val)).ToString());
                }
                //Update Info
                _InternalUnits = NewUnits;

                ChangeUserUnitSystem(UnitTypeChooser.GetUnitSystem(), false);

                return true;
            }
            return false;
        }

        public bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert)
        {
            // Only the display changes: _Value stays in internal units, so DoConvert is not needed
            // and UpdateUserValue just reformats it.
            string NewUnits = UnitConverter.GetEquivalent(System, _InternalUnits, _InternalUnits);
            if (_UserUnits != NewUnits)
            {

                //Update Info
                this.UserUnits = NewUnits;

                UpdateUserValue();
                
                return true;
            }
            return false;
        }

        public new virtual Val GetVal(Evaluation.PropertyId Property)
        {
            // Hides the base GetVal. Defaulted and disabled are exact comparisons of _Value, and
            // IsDisabled is false when the source has no disabled value. Unknown properties return
            // null.
            switch (Property)
            {
                case Evaluation.PropertyId.Standard_Visibility:
                    if (this.IsVisible)
                    {
                        return new VisibilityVal(ZenteVel.DataHandlers.Visibility.Visible);
                    }
                    else
                    {
                        return new VisibilityVal(ZenteVel.DataHandlers.Visibility.Hidden);
                    }
                case Evaluation.PropertyId.Standard_IsDefaulted:
                    if (_Value == this.SetSrc.GetSettingNumberDefaultValue())
                    {
                        return new BoolVal(true);
                    }
                    else
                    {
                        return new BoolVal(false);
                    }
                case Evaluation.PropertyId.Standard_Value:
                    //otherwise, return value
                    return new DoubleVal((Convert.ToDouble(_Value)));
                case Evaluation.PropertyId.Standard_IsDisabled:
                    decimal? disabled_value = SetSrc.GetDisabledValue();
                    if (disabled_value != null && _Value == disabled_value)
                    {
                        return new BoolVal(true);
                    }
                    else
                    {
                        return new BoolVal(false);
                    }
                default:
                    //not available or has no meaning for this item
                    return null;
            }
        }

        public virtual bool SetVal(Evaluation.PropertyId prop, Val value)
        {
            bool changed = false;
            switch (prop)
            {
                case Evaluation.PropertyId.Standard_Value:
                    // Only Standard_Value with a string is handled; any other property or value
                    // type returns false.
                    if ((value != null) && (value.ValueType == ValType.String))
                    {
                        changed = ChangeValue((string)value.ValueObj);
                    }

                    break;
            }

            return changed;
        }

        protected virtual bool ChangeValue(string value)
        {
            bool changed = false;
            // Parsed with the invariant culture, unlike UserValue, which uses the current culture.
            // Convert.ToDecimal throws FormatException for non-numeric text, and an off-tick
            // number is ignored, returning false.
            var num = Convert.ToDecimal(value, new CultureInfo(string.Empty));
            if (IsValidNumber(num))
            {
                if (Value != num)
                {
                    Value = num;
                    changed = true;

                    //user value has based on changed units
                    UpdateUserValue();
                }
            }

            return changed;
        }
    }
}
