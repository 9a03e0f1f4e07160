namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// TgProWeekSch: 7 slots of one day each, start as hour, minute and AM/PM, duration in whole
    /// minutes; no interval, start date or pre-alarm is stored.
    /// </summary>
    public class TgProSchConfigData : SchedulerConfig
    {
        public TgProSchConfigData()
        {
            StartTimeResolution = 1;
            DurationMin = 1;
            DurationMax = MiscConstants.MinutesPerDay;
            DurationInterval = 1;
            MaxPreAlarmTime = 0;
            IsIntervalType = false;
            CanSetPreAlarm = false;
            RepeatIntervalType = RepeatTypes.Weekly;
            IsWeeklyViewEnabled = true;
            MaxDailyInterval = 1;
            MaxWeeklyInterval = 1;
            StartDateSelectionRange = StartDateTypes.DateOnly;
        }
    }
}
