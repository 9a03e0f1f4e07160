/*
 * Builds an error for a number setting whose text is not a number, carrying the nearest correct
 * value to suggest. GetMessage looks up a localized text and puts that value, formatted with the
 * stored format, in place of "{0}". With no culture source the message is null.
 */
using ZenteVel.Culture;

namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public class SetNumNotANumberError : ISettingError, ISimpleCultureMessage
    {
        private readonly decimal _nearestCorrectValue;
        private readonly ICultureSource _culture;
        private readonly string _format;
        
        public SetNumNotANumberError(decimal nearestCorrectValue, ICultureSource culture, string format)
        {
            _nearestCorrectValue = nearestCorrectValue;
            _culture = culture;
            _format = format;
        }

        /// <summary>
        /// Reports Error severity, unlike the not-on-tick case, which reports Warning.
        /// </summary>
        public SettingErrorType Error
        {
            get { return SettingErrorType.Error; }
        }

        public string GetMessage()
        {
            string returnValue = null;
            if (_culture != null)
            {
                returnValue = _culture.GetUserName("com.ralsanix.evlalin.shell.settingNumber.NotANumber");
                // Example: with format "0.00" and value 2.5 the placeholder becomes "2.50".
                returnValue = returnValue.Replace("{0}", _nearestCorrectValue.ToString(_format));
            }
            return returnValue;
        }
    }
}
