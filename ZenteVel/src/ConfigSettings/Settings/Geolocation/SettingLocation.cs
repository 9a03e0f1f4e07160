/*
 * Holds a geolocation setting as latitude and longitude and keeps a user-facing "lat,lon" text in
 * step with it. Text typed by the user is parsed into the coordinates. Coordinates loaded from
 * stored settings or device bytes are written back out as invariant-culture text. Each path raises
 * property-change notifications for the UI. The coordinates become device bytes through the
 * source's data handler and are written as Key, Latitude and Longitude entries for a settings
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZenteVel.Setting;
using ZenteVel.Memory;
using ZenteVel.ConfigMng;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.Utility;

namespace ZenteVel.ConfigSettings.Settings.Geolocation
{
    public class SettingLocation : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IGetVal
    {
        /// <summary>
        /// These coordinates are the stored value; only a successful parse, a settings load or a
        /// device update changes them.
        /// </summary>
        private double _latitude;
        private double _longitude;
        private bool _isError;

        /// <summary>
        /// Display text, which may hold an unparsable string while _isError is set.
        /// </summary>
        private String _userValue;

        public SettingLocation()
        {
        }

        public string UserValue
        {
            get
            {
                return _userValue;
            }
            set
            {
                // Assigning the same text again does nothing, so no notification or re-parse
                // occurs.
                if (value != _userValue)
                {
                    _userValue = value;
                    NotifyPropertyChanged("UserValue");
                    UpdateInternalValueFromUserValue(value);
                }
            }
        }

        public bool IsError
        {
            get { return _isError; }
        }

        private void UpdateInternalValueFromUserValue(string location)
        {
            bool isError;
            double lat;
            double lon;
            // Parse User Location
            ( isError, lat, lon) = Location.Parse(location);

            // On a parse failure the previous coordinates are kept, so a later write still sends
            // the last valid location.
            if (isError==true)
            {
                _isError = true;
            }
            else
            {
                _isError = false;
                _latitude = lat;
                _longitude = lon;
            }

            NotifyPropertyChanged("IsError");
        }

        private void UpdateUserValueFromInternalValue()
        {
            // Example: latitude 47.5 and longitude -122.25 give "47.5,-122.25", always with a dot
            // whatever the UI culture.
            _userValue = _latitude.ToString(CultureInfo.InvariantCulture) + "," + _longitude.ToString(CultureInfo.InvariantCulture);
            _isError = false;
            NotifyPropertyChanged("UserValue");
            NotifyPropertyChanged("IsError");
        }

        public void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            base.Init(Host, Parent, DataSource);
            // Builds the initial text after base initialisation; with untouched fields this is
            // "0,0".
            UpdateUserValueFromInternalValue();
        }

        public bool CanWrite(bool SingleWrite)
        {
            return CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite);
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            // Converts the coordinates through the data handler with a null first argument and
            // returns no mask.
            return new Tuple<byte[], byte[]>(SetSrc.GetDataHandler().ConvertBack(null, _Host.GetIFindControl(), new GeolocationVal(_latitude, _longitude)).ToByteArray(), null);
        }

        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>(2);
            dict.Add("Key", Key);
            // Coordinates are stored as invariant-culture text so Update(SetInfo, ...) can parse
            // them back with the same culture.
            dict.Add("Latitude", _latitude.ToString(CultureInfo.InvariantCulture));
            dict.Add("Longitude", _longitude.ToString(CultureInfo.InvariantCulture));
            Populator.AddSetting(Key, dict);
        }

        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        public void Update(SetInfo Data, Setting.Settings FullSettingsData)
        {
            // Empty data leaves the current location unchanged.
            if (Data.IsEmpty)
                return;

            _latitude = Convert.ToDouble(Data["Latitude"], CultureInfo.InvariantCulture);
            _longitude = Convert.ToDouble(Data["Longitude"], CultureInfo.InvariantCulture);
            UpdateUserValueFromInternalValue();
        }

        public void Update(byte[] Data)
        {
            GeolocationVal newVal = SetSrc.GetDataHandler().Convert(null, _Host.GetIFindControl(), new ByteArrayVal(Data)) as GeolocationVal;
            // An invalid decoded value resets the location to 0,0 rather than keeping the old one.
            if (!newVal.IsValid)
            {
                _latitude = 0.0;
                _longitude = 0.0;
            }
            else
            {
                _latitude = newVal.Latitude;
                _longitude = newVal.Longitude;
            }
            UpdateUserValueFromInternalValue();
        }

        public Val GetVal(PropertyId Property)
        {
            // Only visibility is answered, mapped from the item's visible flag; other properties
            // give null.
            if (Property == PropertyId.Standard_Visibility)
                return new VisibilityVal(_IsVisible ? Visibility.Visible : Visibility.Hidden);
            return null;
        }
    }
}
