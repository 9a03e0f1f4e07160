namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// TgWeekSchWOptions: the TgWeekSch slots with a resume flag, so the same limits.
    /// </summary>
    public class TgWeekSchWOptsConfigData : SchedulerConfig
    {
        public TgWeekSchWOptsConfigData()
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
