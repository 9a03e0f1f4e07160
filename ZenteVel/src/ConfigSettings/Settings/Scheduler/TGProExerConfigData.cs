namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// TgProExer: one exerciser that stores its repeat interval in days, the start time in 12 hour
    /// form and the full start date, so the date can be chosen up to a year ahead. Daily
    /// intervals stop at 6 so that a multiple of 7 days always reads back as weekly.
    /// </summary>
    public class TGProExerConfigData : SchedulerConfig
    {
        public TGProExerConfigData()
        {
            StartTimeResolution = 1;
            DurationMin = 1;
            DurationMax = MiscConstants.MinutesPerDay;
            DurationInterval = 1;
            MaxPreAlarmTime = 15;
            IsIntervalType = true;
            CanSetPreAlarm = true;
            RepeatIntervalType = RepeatTypes.Interval;
            IsWeeklyViewEnabled = true;
            MaxDailyInterval = 6;
            MaxWeeklyInterval = 52;
            StartDateSelectionRange = StartDateTypes.DateAndMonth;
        }
    }
}
