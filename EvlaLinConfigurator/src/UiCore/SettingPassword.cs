/*
 * Holds a password-enabled flag and a try count, and moves them between the UI, a 36-byte device
 * block and a key-value dictionary. When enabled, the block holds the first 35 bytes of a hash of
 * the front-panel password setting's UserValue, with the try count in its last byte; when
 * disabled, every byte is 0xFF. Reading a block back treats a last byte of 0xFF as disabled and
 * resets the tries to 10; any other value is taken as the try count. The dictionary form stores
 * Enabled and NumOfTries as invariant-culture text, which Update(SetInfo) parses back.
 */
using System;
using System.Globalization;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.Settings.Password;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Memory;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.UiCore
{
    public class SettingPassword : ConfigUiItem, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate
    {
        private bool _IsPasswordEnabled;
        private int _NumberOfTries = 10;

        public SettingPassword(string Key, ConfigUiHost ConfigHost, ConfigUiItem Parent, ConfigSource ConfigSrc)
        {
            _Key = Key;
            SetPassXmlUtil src = new SetPassXmlUtil(Key, ConfigSrc);
            Init(ConfigHost, Parent, src);
        }

        public SetPassXmlUtil SetSrc
        {
            get { return (SetPassXmlUtil)_SetSrc; }
        }

        public bool IsPasswordEnabled
        {
            get { return _IsPasswordEnabled; }
            set
            {
                if (value != _IsPasswordEnabled)
                {
                    _IsPasswordEnabled = value;
                    NotifyPropertyChanged("IsPasswordEnabled");
                }
            }
        }

        public int NumberOfTries
        {
            get { return _NumberOfTries; }
            set
            {
                if (value != _NumberOfTries)
                {
                    _NumberOfTries = value;
                    NotifyPropertyChanged("NumberOfTries");
                }
            }
        }

        public int[] NumberOfTriesOptions
        {
            // Choices offered for the try count, 3 to 10; each fits in the single byte it is
            // stored in.
            get { return new[] { 3, 4, 5, 6, 7, 8, 9, 10 }; }
        }

        public bool CanWrite(bool SingleWrite)
        {
            return true;
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            byte[] output = new byte[36];
            if (_IsPasswordEnabled)
            {
                // The password text comes from a separate setting found by key through the host,
                // cast to SettingNumber to read its UserValue.
                string passKey = SetSrc.GetFrontPanelPasswordSetting();
                ISetVal passSetting = Host.GetIFindControl().FindControl(passKey) as ISetVal;
                string passWdStr = ((SettingNumber)passSetting).UserValue; //This is the source of the UserOption
                byte[] hash = PasswordHash.CreateHash(passWdStr);
                // Only 35 bytes of the hash are copied, leaving byte 35 for the try count; with 5
                // tries the block ends in 5.
                Buffer.BlockCopy(hash, 0, output, 0, 35);
                output[35] = (byte)_NumberOfTries;
            }
            else
            {
                for (int b = 0; b < output.Length; b++)
                {
                    output[b] = 0xFF;
                }
            }
            // The second element of the tuple is always null.
            return new Tuple<byte[], byte[]>(output, null);
        }

        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            var dict = new System.Collections.Generic.Dictionary<string, string>(3);
            dict.Add("Key", Key);
            dict.Add("Enabled", _IsPasswordEnabled.ToString(new CultureInfo(String.Empty)));
            dict.Add("NumOfTries", _NumberOfTries.ToString(new CultureInfo(String.Empty)));
            Populator.AddSetting(Key, dict);
        }

        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData)
        {
            // An empty SetInfo leaves the current flag and count untouched.
            if (Data.IsEmpty)
            {
                return;
            }

            if (Convert.ToBoolean(Data["Enabled"], new CultureInfo(String.Empty)))
            {
                IsPasswordEnabled = true;
            }
            else
            {
                IsPasswordEnabled = false;
            }

            // Setting through the properties raises a change notice only when a value actually
            // differs.
            NumberOfTries = Convert.ToInt32(Data["NumOfTries"], new CultureInfo(String.Empty));
        }

        public void Update(byte[] Data)
        {
            // Needs at least 36 bytes. A last byte of 5 reads back as enabled with 5 tries; 0xFF
            // reads as disabled, with the count reset to 10, the field's starting value.
            if (Data[35] != 0xFF)
            {
                IsPasswordEnabled = true;
                NumberOfTries = Data[35];
            }
            else
            {
                IsPasswordEnabled = false;
                NumberOfTries = 10;
            }
        }
    }
}
