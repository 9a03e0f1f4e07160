using System;
using System.Collections.Generic;
using System.Text;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Text;
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Free text setting, stored in the device as ASCII padded with zeros to MaxLength. It also
    /// serves as a plain text box without host or source (the sender name).
    /// </summary>
    public class SettingText : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate
    {
        private int _MaxLength;
        private string _UserText = string.Empty;

        private ISettingTextUtil TextSrc
        {
            get { return _SetSrc as ISettingTextUtil; }
        }

        /// <summary>
        /// Longest text in characters; 0 means no limit.
        /// </summary>
        public int MaxLength
        {
            get { return _MaxLength; }
            set
            {
                if (value != _MaxLength)
                {
                    _MaxLength = value;
                    NotifyPropertyChanged("MaxLength");
                    // Assigning the current text again runs the setter, which cuts it to the new
                    // limit and notifies only if the text changed.
                    UserText = _UserText;
                }
            }
        }

        /// <summary>
        /// The text; zeros that pad a device value are dropped and longer text is cut to MaxLength.
        /// </summary>
        public string UserText
        {
            get { return _UserText; }
            set
            {
                // Null becomes empty and trailing zeros are dropped, so padding read from the
                // device does not count as text.
                string Text = (value ?? string.Empty).TrimEnd('\0');
                if (TextSrc != null)
                {
                    // The source's limit is applied first and then _MaxLength, which can differ
                    // once MaxLength has been set directly.
                    Text = TextSrc.GetTextLen().Truncate(Text);
                }
                if ((_MaxLength > 0) && (Text.Length > _MaxLength))
                {
                    Text = Text.Substring(0, _MaxLength);
                }
                // Change notifications, including the host's, are raised only on a real change.
                if (Text != _UserText)
                {
                    _UserText = Text;
                    NotifyPropertyChanged("UserText");
                    NotifyPropertyChanged("DisplayValueString");
                    if (_Host != null)
                    {
                        _Host.ChangeNotification(this);
                    }
                }
            }
        }

        public string DisplayValueString
        {
            get { return _UserText; }
        }

        /// <summary>
        /// The text as ASCII, padded with zeros to MaxLength when there is a limit.
        /// </summary>
        public byte[] CreateByteArray()
        {
            byte[] Text = Encoding.ASCII.GetBytes(_UserText);
            // There is no padding when the limit is 0 or the text already reaches it. For example,
            // MaxLength 8 and "ABC" give 3 text bytes followed by 5 zeros. Characters outside
            // ASCII are encoded as '?'.
            if (_MaxLength <= Text.Length)
            {
                return Text;
            }
            byte[] Padded = new byte[_MaxLength];
            Buffer.BlockCopy(Text, 0, Padded, 0, Text.Length);
            return Padded;
        }

        /// <summary>
        /// Checksum of CreateByteArray as the sender factories check it when they read a name.
        /// </summary>
        public byte Checksum()
        {
            return (byte)new TgChecksum(1, 0, null, null).CalculateChecksum(CreateByteArray());
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            if (TextSrc != null)
            {
                // Fields are set directly here so that initialisation does not report a change to
                // the host.
                _MaxLength = TextSrc.GetMaxLength();
                _UserText = TextSrc.GetTextLen().Truncate(TextSrc.GetDefaultEnabledSel());
                NotifyPropertyChanged("MaxLength");
                NotifyPropertyChanged("UserText");
                NotifyPropertyChanged("DisplayValueString");
            }
        }

        public override bool ChangeDisplayIndex(string NewIndex)
        {
            if ((NewIndex == DisplayIndex) || (TextSrc == null))
            {
                return false;
            }
            // The user's text survives the index change: Init resets it to the new default, and
            // the setter then reapplies the old text under the new limit.
            string OldText = _UserText;
            DisplayIndex = NewIndex;
            TextSrc.UpdateDisplayIndex(NewIndex);
            Init(Host, Parent, _SetSrc);
            UserText = OldText;
            Host.ChangeNotification(this);
            return true;
        }

        public bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            return new Tuple<byte[], byte[]>(CreateByteArray(), null);
        }

        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            // "Value" is the key that Update(SetInfo) reads back.
            Dictionary<string, string> Info = new Dictionary<string, string>(2);
            Info.Add("Key", Key);
            Info.Add("Value", _UserText);
            Populator.AddSetting(Key, Info);
        }

        public bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(_RwType);
        }

        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData)
        {
            // Empty data leaves the current text unchanged.
            if (Data.IsEmpty)
            {
                return;
            }
            UserText = Data["Value"];
        }

        public void Update(byte[] Data)
        {
            // The text runs up to the first zero byte, or the whole array if there is none. For
            // example, {0x41, 0x42, 0, 0} gives "AB".
            int End = Array.IndexOf(Data, (byte)0);
            UserText = Encoding.ASCII.GetString(Data, 0, (End < 0) ? Data.Length : End);
        }
    }
}
