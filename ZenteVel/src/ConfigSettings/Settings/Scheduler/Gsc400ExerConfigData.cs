namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// 400GenExer: one exerciser that stores its repeat interval in days, the start hour only and
    /// the start day of the month only. Daily intervals stop at 6 so that a multiple of 7 days
    /// always reads back as weekly, as SettingScheduler.Convert_400ExerSch reads it.
    /// </summary>
    public class Gsc400ExerConfigData : SchedulerConfig
    {
        public Gsc400ExerConfigData()
        {
            StartTimeResolution = 60;
            DurationMin = 1;
            DurationMax = MiscConstants.MinutesPerDay;
            DurationInterval = 1;
            MaxPreAlarmTime = 15;
            IsIntervalType = true;
            CanSetPreAlarm = true;
            RepeatIntervalType = RepeatTypes.Interval;
            IsWeeklyViewEnabled = true;
            MaxDailyInterval = 6;
            MaxWeeklyInterval = 4;
            StartDateSelectionRange = StartDateTypes.DateOnly;
        }
    }
}
