using System;
using ZenteVel.Memory;
using ZenteVel.DataHandlers;
using ZenteVel.ConfigMng;

namespace EvlaLinConfigurator.UiCore.DataHandlers
{
    /// <summary>
    /// This is the actual data handler for converting a percentage value for a settings into
    /// an absolute value.
    /// </summary>
    public class PercentToAbsConvDataHandler : IDataHandler
    {
        #region Fields
        /// <summary>
        /// The key for the percentage setting which will be converted to an absolute value.
        /// </summary>
        private string _RelOrAbsSettingKey;

        /// <summary>
        /// The key for the base setting on which the percentage setting was applied over.
        /// </summary>
        private string _BaseSettingKey;

        /// <summary>
        /// Determines if the absolute value needs to be converted to a percentage value.
        /// </summary>
        private bool _Reverse;
        #endregion

        #region Constructors
        /// <summary>
        /// A constructor that fills-in the members.
        /// </summary>
        /// <param name="PercentSettingKey">The key for the percentage setting
        /// which will be converted to an absolute value.</param>
        /// <param name="BaseSettingKey">The key for the base setting on which
        /// the percentage setting was applied over.</param>
        public PercentToAbsConvDataHandler(string PercentSettingKey, string BaseSettingKey)
        {
            _RelOrAbsSettingKey = PercentSettingKey;
            _BaseSettingKey = BaseSettingKey;
        }

        /// <summary>
        /// A constructor that fills-in the members.
        /// </summary>
        /// <param name="RelOrAbsSettingKey">The key for the percentage setting
        /// which will be converted to an absolute value.</param>
        /// <param name="BaseSettingKey">The key for the base setting on which
        /// the percentage setting was applied over.</param>
        /// <param name="Reverse">Indicator for treating the input value as 
        /// an absolute value and will convert it to percentage value.</param>
        public PercentToAbsConvDataHandler(string RelOrAbsSettingKey, string BaseSettingKey, bool Reverse)
        {
            _RelOrAbsSettingKey = RelOrAbsSettingKey;
            _BaseSettingKey = BaseSettingKey;
            _Reverse = Reverse;
        }
        #endregion

        #region methods

        /// <summary>
        /// Converts the percentage setting into its absolute value equivalent.
        /// </summary>
        /// <param name="ExternalHost">The driver for finding UI controls.</param>
        /// <returns>An actions val with an assignment action for the percentage setting
        /// in which the assigned value is the absolute equivalent of the percentage setting.</returns>
        private Val ConvertPercentToAbsolute(IFindControl ExternalHost)
        {
            // Both settings must be SettingNumber controls found through the host; a missing key
            // or a different control type throws rather than producing a value.
            SettingNumber baseSetting = ExternalHost.FindControl(_BaseSettingKey) as SettingNumber;
            if (baseSetting == null)
            {
                throw new InvalidOperationException("The base setting specified is invalid.");
            }

            SettingNumber percentSetting = ExternalHost.FindControl(_RelOrAbsSettingKey) as SettingNumber;
            if (percentSetting == null)
            {
                throw new InvalidOperationException("The percent setting specified is invalid.");
            }

            string actions;
            // A checked percent setting means disabled, so the result is the Disabled action and
            // no arithmetic is done.
            if (percentSetting.Checked == true)
            {
                actions = "[Value][=][Disabled]";
            }
            else
            {
                // The product is rounded with Math.Round's default banker's rounding, so 50% of 5
                // (2.5) gives 2 and 50% of 7 (3.5) gives 4.
                var newValue = Math.Round((percentSetting.Value / 100) * baseSetting.Value);
                // ToString uses the current culture, so on some systems the action text may carry
                // a culture-specific number format.
                actions = "[Value][=][" + newValue.ToString() + "]";
            }
            return new ActionsVal(actions);
        }

        /// <summary>
        /// Converts the absolute value into its percentage equivalent.
        /// </summary>
        /// <param name="ExternalHost">The driver for finding UI controls.</param>
        /// <returns>An actions val with an assignment action for the percentage setting
        /// in which the assigned value is the percentage value of the input absolute setting</returns>
        private Val ConvertAbsoluteToPercent(IFindControl ExternalHost)
        {
            SettingNumber baseSetting = ExternalHost.FindControl(_BaseSettingKey) as SettingNumber;
            if (baseSetting == null)
            {
                throw new InvalidOperationException("The base setting specified is invalid.");
            }

            SettingNumber absoluteSetting = ExternalHost.FindControl(_RelOrAbsSettingKey) as SettingNumber;
            if (absoluteSetting == null)
            {
                throw new InvalidOperationException("The absolute setting specified is invalid.");
            }

            string actions;
            if (absoluteSetting.Checked == true)
            {
                actions = "[Value][=][Disabled]";
            }
            else
            {
                // Example: an absolute value of 30 over a base of 120 gives 0.25 * 100 = 25. A
                // base of 0 divides by zero, and depending on the numeric type of Value this
                // either throws or gives a non-finite result.
                var newValue = Math.Round((absoluteSetting.Value / baseSetting.Value) * 100);
                actions = "[Value][=][" + newValue.ToString() + "]";
            }
            return new ActionsVal(actions);
        }
        #endregion

        #region IConversion Members
        /// <summary>
        /// Converts percentage setting to absolute setting or vice versa.
        /// </summary>
        /// <param name="ExternalDs">The external data segment.</param>
        /// <param name="ExternalHost">The UI host.</param>
        /// <param name="Value">The input val, not used by this conversion.</param>
        /// <returns>The calculated value action for the respective setting.</returns>
        public Val Convert(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // The direction is fixed when the handler is built; the input Value is never read in
            // either direction.
            if (_Reverse == false)
            {
                return ConvertPercentToAbsolute(ExternalHost);
            }
            else
            {
                return ConvertAbsoluteToPercent(ExternalHost);
            }
        }

        /// <summary>
        /// This is a unidirecctional data handler. This method intentionally left without implementation.
        /// </summary>
        /// <param name="ExternalDs">The external data segment</param>
        /// <param name="ExternalHost">The UI host.</param>
        /// <param name="Value">The val to be converted.</param>
        /// <returns>Throws an exception because it is not supported.</returns>
        public Val ConvertBack(Mem ExternalDs, IFindControl ExternalHost, Val Value)
        {
            // The handler only goes one way, so any round-trip use throws.
            throw new NotSupportedException();
        }
        #endregion
    }
}
