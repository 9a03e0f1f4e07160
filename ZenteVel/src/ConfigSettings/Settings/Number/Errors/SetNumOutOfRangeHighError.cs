/*
 * Builds an error for a number setting above its upper limit, carrying that limit. GetMessage
 * looks up a localized text and puts the limit, formatted with the stored format, in place of
 * "{0}". With no culture source it returns null.
 */
using System;
using ZenteVel.Culture;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumOutOfRangeHighError : ISettingError, ISimpleCultureMessage
    {
        private readonly decimal _highLimit;
        private readonly ICultureSource _culture;
        private readonly string _format;

        public SetNumOutOfRangeHighError(decimal highLimit, ICultureSource culture, string format)
        {
            _highLimit = highLimit;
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
                returnValue = _culture.GetUserName("com.ralsanix.evlalin.shell.settingNumber.OutOfRangeHighError");
                // Example: with format "0" and limit 100 the placeholder becomes "100"; formatting
                // uses the current culture.
                returnValue = returnValue.Replace("{0}", _highLimit.ToString(_format));
            }
            return returnValue;
        }

        #endregion
    }
}
