/*
 * Turns a setting error into a bool for bindings. A non-null ISettingError gives ActiveBoolValue
 * when MatchAll is set or when its Error equals ErrorType. Anything else, null included, gives the
 * opposite value.
 */
using ZenteVel.ConfigSettings.Settings.Number.Errors;
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvlaLinConfigurator.GUI.Support
{
    [ValueConversion(typeof(ISettingError), typeof(bool))]
    public class ISetErrToBoolConverter : IValueConverter
    {
        private bool _matchAll;
        private SettingErrorType _errType;
        private bool _activeBoolValue;

        public ISetErrToBoolConverter()
        {
            // With these defaults any error matches and a match gives true, so ErrorType has no
            // effect until MatchAll is set to false.
            _matchAll = true;
            _errType = SettingErrorType.CopyError;
            _activeBoolValue = true;
        }

        public bool MatchAll
        {
            get { return _matchAll; }
            set { _matchAll = value; }
        }

        public SettingErrorType ErrorType
        {
            get { return _errType; }
            set { _errType = value; }
        }

        public bool ActiveBoolValue
        {
            get { return _activeBoolValue; }
            set { _activeBoolValue = value; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Will be returned if no 'match'
            bool InactiveValue = !_activeBoolValue;

            ISettingError err = value as ISettingError;
            if (err != null)
            {
                // With MatchAll false, ErrorType CopyError and ActiveBoolValue false, a CopyError
                // gives false, while any other error or null gives true.
                if (_matchAll || (err.Error == _errType))
                {
                    return _activeBoolValue;
                }
            }
            return InactiveValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
