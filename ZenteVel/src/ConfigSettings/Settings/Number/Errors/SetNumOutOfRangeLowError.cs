/*
 * Builds an error for a number setting below its lower limit, carrying that limit. GetMessage
 * looks up a localized text and puts the limit, formatted with the stored format, in place of
 * "{0}". With no culture source it returns null.
 */
using System;
using ZenteVel.Culture;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumOutOfRangeLowError : ISettingError, ISimpleCultureMessage
    {

        private readonly decimal _lowLimit;
        private readonly ICultureSource _culture;
        private readonly string _format;

        public SetNumOutOfRangeLowError(decimal lowLimit, ICultureSource culture, string format)
        {
            _lowLimit = lowLimit;
            _culture = culture;
            _format = format;
        }

        #region ISettingError Members

        public SettingErrorType Error
        {
            get { return SettingErrorType.Error; }
        }

        public string GetMessage()
        {
            string returnValue = null;
            if (_culture != null)
            {
                returnValue = _culture.GetUserName("com.ralsanix.evlalin.shell.settingNumber.OutOfRangeLowError");
                // Example: with format "0.0" and limit -5 the placeholder becomes "-5.0";
                // formatting uses the current culture.
                returnValue = returnValue.Replace("{0}", _lowLimit.ToString(_format));
            }
            return returnValue;
        }

        #endregion
    }
}
