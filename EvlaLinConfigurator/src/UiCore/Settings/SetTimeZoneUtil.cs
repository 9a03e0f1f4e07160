using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings.TimeZone;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;

namespace EvlaLinConfigurator.UiCore.Settings
{
    /// <summary>
    /// An implementation of the setting source for the time zone utility which,
    /// extends the default settings source and adds the specific functionality.
    /// </summary>
    public class SetTimeZoneUtil : SettingsSource, ISetTimeZoneUtil
    {
        #region fields

        /// <summary>
        /// Kept only so UI code can reach the culture through the Culture property; the setting
        /// behaviour itself comes from SettingsSource.
        /// </summary>
        private readonly UiCulture _uiSrc;
        #endregion

        #region constructors

        /// <summary>
        /// An overloaded constructor which accepts the required parameters.
        /// </summary>
        /// <param name="Key">The key for the setting that will be visualized.</param>
        /// <param name="DataSource">The configuration source which has finding setting and storing capabilities.</param>
        /// <param name="UiSrc">The UI culture source.</param>
        public SetTimeZoneUtil(string Key, ConfigMng.ISettingDisplaySource DataSource, UiCulture UiSrc)
            : base(Key, DataSource)
        {
            _uiSrc = UiSrc;
        }

        #endregion
        
        #region properties

        /// <summary>
        /// returns the UI culture source.
        /// </summary>
        public UiCulture Culture
        {
            get { return _uiSrc; }
        }
        #endregion
    }
}
