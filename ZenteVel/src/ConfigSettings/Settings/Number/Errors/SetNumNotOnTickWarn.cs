/*
 * Builds a warning for a number setting whose value is not on an interval tick, carrying the
 * nearest valid value. GetMessage looks up a localized text and puts that value, formatted with
 * the stored format, in place of "{0}". With no culture source it returns null.
 */
using ZenteVel.Culture;
using System;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumNotOnTickWarn : ISettingError, ISimpleCultureMessage
    {
        private readonly decimal _nearestCorrectValue;
        private readonly ICultureSource _culture;
        private readonly string _format;
        
        public SetNumNotOnTickWarn(decimal nearestCorrectValue, ICultureSource culture, string format)
        {
            _nearestCorrectValue = nearestCorrectValue;
            _culture = culture;
            _format = format;
        }

        #region ISettingError Members

        public SettingErrorType Error
        {
            // Warning severity, where the range and not-a-number cases report Error.
            get { return SettingErrorType.Warning; }
        }

        public string GetMessage()
        {
            string returnValue = null;
            if (_culture != null)
            {
                returnValue = _culture.GetUserName("com.ralsanix.evlalin.shell.settingNumber.NotOnIntervalWarn");
                // Example: with format "0.0" and nearest value 12.25 the placeholder becomes
                // "12.2" or "12.3" per decimal rounding.
                returnValue = returnValue.Replace("{0}", _nearestCorrectValue.ToString(_format));
            }
            return returnValue;
        }

        #endregion
    }

}
