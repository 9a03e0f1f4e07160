using System;
using System.Collections.Generic;
using System.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.Memory;
using ZenteVel.Setting;

namespace ZenteVel.ConfigSettings.Settings.TimeZone
{
    /// <summary>
    /// Time zone setting: the user picks one of the system's time zones; the device holds its UTC
    /// offset in minutes (through the setting's data handler, else as a signed 16-bit little-endian
    /// number) and the settings file holds the zone's id.
    /// </summary>
    public class SettingTimeZone : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate
    {
        private TimeZoneInfo _SelectedTimeZone = TimeZoneInfo.Utc;

        public ISetTimeZoneUtil TimeZoneSrc
        {
            get { return (ISetTimeZoneUtil)_SetSrc; }
        }

        public IList<TimeZoneInfo> TimeZones
        {
            get { return TimeZoneInfo.GetSystemTimeZones(); }
        }

        public TimeZoneInfo SelectedTimeZone
        {
            get { return _SelectedTimeZone; }
            set
            {
                if ((value != null) && !value.Equals(_SelectedTimeZone))
                {
                    _SelectedTimeZone = value;
                    NotifyPropertyChanged("SelectedTimeZone");
                    Host.ChangeNotification(this);
                }
            }
        }

        /// <summary>
        /// Offset from UTC in minutes, without daylight saving.
        /// </summary>
        public int OffsetMinutes
        {
            get { return (int)_SelectedTimeZone.BaseUtcOffset.TotalMinutes; }
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            _SelectedTimeZone = TimeZoneInfo.Utc;
            NotifyPropertyChanged("SelectedTimeZone");
        }

        public bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            int Minutes = OffsetMinutes;
            IDataHandler Handler = SetSrc.GetDataHandler();
            byte[] Data = (Handler != null)
                ? ValConvert.ToByteArray(Handler.ConvertBack(null, _Host.GetIFindControl(), new IntVal(Minutes)))
                : new byte[] { (byte)Minutes, (byte)(Minutes >> 8) };
            return new Tuple<byte[], byte[]>(Data, null);
        }

        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            Dictionary<string, string> Info = new Dictionary<string, string>(2);
            Info.Add("Key", Key);
            Info.Add("Value", _SelectedTimeZone.Id);
            Populator.AddSetting(Key, Info);
        }

        public bool CanDoDeviceUpdate()
        {
            return CanWriteCanUpdateHelper.CanUpdate(_RwType);
        }

        public void Update(SetInfo Data, Setting.Settings FullSettingsData)
        {
            if (Data.IsEmpty)
            {
                return;
            }
            TimeZoneInfo Zone = TimeZones.FirstOrDefault(z => z.Id == Data["Value"]);
            if (Zone != null)
            {
                SelectedTimeZone = Zone;
            }
        }

        /// <summary>
        /// Picks the first system time zone with the device's offset; an offset that no zone has
        /// leaves the selection as it is.
        /// </summary>
        public void Update(byte[] Data)
        {
            IDataHandler Handler = SetSrc.GetDataHandler();
            int Minutes = (Handler != null)
                ? ValConvert.ToInt(Handler.Convert(null, _Host.GetIFindControl(), new ByteArrayVal(Data)))
                : (short)(Data[0] | (Data[1] << 8));
            TimeZoneInfo Zone = TimeZones.FirstOrDefault(z => (int)z.BaseUtcOffset.TotalMinutes == Minutes);
            if (Zone != null)
            {
                SelectedTimeZone = Zone;
            }
        }
    }
}
