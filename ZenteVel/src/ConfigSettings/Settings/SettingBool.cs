/*
 * A two-option boolean setting in which Option1 stands for false (disabled) and Option2 for true
 * (enabled). Both options are derived from the single field _Option1Checked, so exactly one is
 * checked at any time. Init casts the settings source to IBoolUtility, which supplies the option
 * keys, the stored bit values and the default. Values come in from device bytes, from a saved
 * settings dictionary or through SetVal. They go out as bit data, as a key/value dictionary or
 * through GetVal. Every change made through Option1Checked notifies both option properties and the
 * host.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.Bool;
using ZenteVel.ConfigMng;

namespace ZenteVel.ConfigSettings.Settings
{
    public class SettingBool : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IGetVal, ISetVal
    {
        #region Settings Implmentation

        /// <summary>
        /// The one state behind both radio options; Option2Checked is always its negation.
        /// </summary>
        bool _Option1Checked;

        /// <summary>
        /// User configurable name
        /// </summary>
        public string Option1KeyString     //"ConfigCfgCh1ProxEnParm_Caption_Option1"
        {
            get
            {
                // GetOptionKey(false) gives Option1's key and GetOptionKey(true) gives Option2's;
                // the text is then looked up in the host's culture, so Init must have run.
                string Key = _BoolUtil.GetOptionKey(false);
                return _Host.UiCulture.CultureSource.GetUserName(Key);
            }
        }

        public string Option1ToolTip
        {
            get
            {
                string Key = _BoolUtil.GetOptionKey(false);
                return _Host.UiCulture.CultureSource.GetToolTipHelp(Key);
            }
        }

        /// <summary>
        /// User configurable name
        /// </summary>
        public string Option2KeyString     //"ConfigCfgCh1ProxEnParm_Caption_Option2"
        {
            get
            {
                string Key = _BoolUtil.GetOptionKey(true);
                return _Host.UiCulture.CultureSource.GetUserName(Key);
            }
        }

        public string Option2ToolTip
        {
            get
            {
                string Key = _BoolUtil.GetOptionKey(true);
                return _Host.UiCulture.CultureSource.GetToolTipHelp(Key);
            }
        }

        public bool Option1Checked
        {
            get { return _Option1Checked; }
            set
            {
                // Both option properties are notified because one field drives both, and an
                // unchanged value triggers no notification at all.
                if (_Option1Checked != value)
                {
                    _Option1Checked = value;
                    NotifyPropertyChanged("Option1Checked");
                    NotifyPropertyChanged("Option2Checked");
                    Host.ChangeNotification(this);
                }
            }
        }

        public bool Option2Checked
        {
            get { return !_Option1Checked; }
            // Setting Option2Checked to false checks Option1, and the reverse.
            set { Option1Checked = !value; }
        }

        #endregion

        IBoolUtility _BoolUtil;     //dedicated interface for doing stuff with the data

        #region IUiInit Implementation

        /// <summary>
        /// Binds the radio button options to the data source and initializes the internal states
        /// </summary>
        /// <param name="Host"></param>
        /// <param name="Parent"></param>
        /// <param name="DataSource"></param>
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            // The source must implement IBoolUtility, or the cast throws InvalidCastException
            // before any binding happens.
            _BoolUtil = (IBoolUtility)DataSource;
            base.Init(Host, Parent, DataSource);
            
            // The default is written to the field directly, bypassing the setter, so the host gets
            // no change notification here; the two properties are notified by hand. E.g. a default
            // enabled selection of true gives _Option1Checked false, so Option2 is checked.
            _Option1Checked = !_BoolUtil.GetDefaultEnabledSel();     //Convert it from "enabled" to "disabled"
            NotifyPropertyChanged("Option1Checked");
            NotifyPropertyChanged("Option2Checked");
        }

        public override bool ChangeDisplayIndex(string NewIndex)
        {
            if (NewIndex != DisplayIndex)
            {
                // The user's choice is saved only when the setting is not a hidden internal one.
                // Re-running Init below resets the choice to the default for the new index, and
                // the saved choice is then put back. E.g. with Option2 checked and a new default
                // of false, Init checks Option1 and the restore checks Option2 again. For a hidden
                // internal setting, the new default stays.
                bool? oldVal = null;
                if(_RwType != RWType.Internal || _IsVisible)
                    oldVal = Option2Checked;

                DisplayIndex = NewIndex;

                _BoolUtil.UpdateDisplayIndex(NewIndex);
                Init(Host, Parent, (ISettingSourceCommon)_BoolUtil);

                if (_RwType != RWType.Internal || _IsVisible)
                    if (oldVal != null)
                        Option2Checked = oldVal.Value;

                // The host is notified even if the restored value ended up the same as before.
                Host.ChangeNotification(this);
                return true;
            }
            return false;
        }

        #endregion

        #region IUiCanWrite Implementation

        public bool CanWrite(bool SingleWrite)
        {
            // The caller's SingleWrite flag acts as the override, so SingleWrite and
            // ReadOnlySingleWrite types are writable only when it is true.
            return CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }
        #endregion

        #region IUiSettingWriteData Implementation
        //In this control there is no clear/inactive state so always return something if a store value exists
        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            string Value;
            // The store value follows the checked option: false for Option1, true for Option2. If
            // that option has no store value, the result is null, meaning nothing is written.
            if (Option1Checked)
            {
                Value = _BoolUtil.GetBoolStoreValue(false);
            }
            else
            {
                Value = _BoolUtil.GetBoolStoreValue(true);
            }

            if (Value == null)
                return null;

            // The store value string is turned into bits, and all of its bytes become the first
            // item of the result; the second item is always null here.
            var bits = new BitStream(Value);
            return new Tuple<byte[], byte[]>(bits.PeekAll(), null);
        }
        #endregion

        #region IUiGetSettingsDictionary Implementation
        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            var d = new Dictionary<string, string>(2);
            d.Add("Key", Key);
            // The empty culture name is the invariant culture, so the value is "True" or "False",
            // lowercased to "true" or "false" to match Option2Checked.
            d.Add("Value", Option2Checked.ToString(new System.Globalization.CultureInfo(""))
                                         .ToLowerInvariant());

            Populator.AddSetting(Key, d);
        }
        #endregion

        #region IUiCanUpdate Implementation
        public bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(_RwType);
        }

        public void Update(byte[] Data)
        {
            // Bytes are combined little-endian into an int, e.g. {0x01, 0x02} gives 1 + (2 << 8) =
            // 513. Its decimal string is then compared with the two store values.
            int i = 0;
            for (int n = 0; n < Data.Length; n++)
                i += Data[n] << (n * 8);
            // The false store value is tested first, so if both store values match, Option1 wins.
            if (_BoolUtil.GetBoolStoreValue(false) == Convert.ToString(i, new System.Globalization.CultureInfo("")))
            {
                Option1Checked = true;
                return;
            }
            if (_BoolUtil.GetBoolStoreValue(true) == Convert.ToString(i, new System.Globalization.CultureInfo("")))
            {
                Option2Checked = true;
                return;
            }
            // A value matching neither store value falls back to the default selection.
            Option2Checked = _BoolUtil.GetDefaultEnabledSel();
            return;
        }

        public void Update(SetInfo Data, Setting.Settings FullSettingsData)
        {
            // An empty entry leaves the current choice unchanged.
            if (Data.IsEmpty)
                return;

            // Only "True", in any case, selects Option2; any other value, "false" included,
            // selects Option1.
            if (Data["Value"].Equals("True", StringComparison.OrdinalIgnoreCase))
                Option2Checked = true;
            else
                Option1Checked = true;
        }
        #endregion

        #region IGetVal
        public Val GetVal(PropertyId Property)
        {
            switch (Property)
            {
                case PropertyId.Standard_Visibility:
                    // Anything not visible is reported as Hidden.
                    return new VisibilityVal(_IsVisible ? Visibility.Visible : Visibility.Hidden);
                case PropertyId.Standard_Value:
                    // The value is true when Option2 is checked.
                    return new BoolVal(!_Option1Checked);

                default:
                    // Properties other than visibility and value are not supported and yield null.
                    return null;
            }
        }

        public bool SetVal(PropertyId prop, Val value)
        {
            bool changed = false;
            if (prop == PropertyId.Standard_Value)
            {
                // Only string values are accepted for the value property; a null or non-string Val
                // leaves the state as it is and returns false.
                if (value != null && value.ValueType == ValType.String)
                    changed = ChangeValue((string)value.ValueObj);
            }
            // Disabling a switch turns it off (Option1), as a group picker does when it removes
            // the group that the switch enables.
            else if (prop == PropertyId.Command_Standard_Disable)
                changed = ChangeValue("False");
            return changed;
        }

        bool ChangeValue(string value)
        {
            // Hidden internal settings ignore every value change, including the disable command.
            if (RwType == RWType.Internal && !_IsVisible)
                return false;

            // Only "False" and "True" are matched, case-insensitively; any other string changes
            // nothing and returns false, as does a value that is already set.
            if (value.Equals("False", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!Option1Checked)
                {
                    Option1Checked = true;
                    return true;
                }
            }
            else if (value.Equals("True", StringComparison.InvariantCultureIgnoreCase))
            {
                if (!Option2Checked)
                {
                    Option2Checked = true;
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
