using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.UiCore
{
    /// <summary>
    /// Source of an hour meter, a number setting with the number display attributes.
    /// </summary>
    public class SettingHourMeterUtility : SetNumUtilityBase
    {
        public SettingHourMeterUtility(string Key, ISettingDisplaySource DataSource)
            : base(Key, DataSource)
        {
        }
    }
}
