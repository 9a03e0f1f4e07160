namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// TeStartInhibitDailySch: 4 daily windows with the TgWeekSch start and duration words, so
    /// durations of 10 to 1440 minutes; there is no day to choose.
    /// </summary>
    public class TeStartInhibitSchConfigData : SchedulerConfig
    {
        public TeStartInhibitSchConfigData()
        {
            StartTimeResolution = 1;
            DurationMin = 10;
            DurationMax = MiscConstants.MinutesPerDay;
            DurationInterval = 1;
            MaxPreAlarmTime = 0;
            IsIntervalType = false;
            CanSetPreAlarm = false;
            RepeatIntervalType = RepeatTypes.Daily;
            IsWeeklyViewEnabled = false;
            MaxDailyInterval = 1;
            MaxWeeklyInterval = 1;
            StartDateSelectionRange = StartDateTypes.DateOnly;
        }
    }
}
