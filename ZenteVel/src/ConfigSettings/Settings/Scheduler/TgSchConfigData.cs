namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// TgWeekSch: 16 slots of one day each, start and duration in whole minutes. The reader
    /// accepts durations of 10 to 1440 minutes; no interval, start date or pre-alarm is stored.
    /// </summary>
    public class TgSchConfigData : SchedulerConfig
    {
        public TgSchConfigData()
        {
            StartTimeResolution = 1;
            DurationMin = 10;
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
