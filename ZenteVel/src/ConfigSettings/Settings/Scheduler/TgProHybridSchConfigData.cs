namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// TgProHybridWeekSch: 7 TgPro slots, each either one day or every day, so a daily item costs
    /// one slot.
    /// </summary>
    public class TgProHybridSchConfigData : SchedulerConfig
    {
        public TgProHybridSchConfigData()
        {
            StartTimeResolution = 1;
            DurationMin = 1;
            DurationMax = MiscConstants.MinutesPerDay;
            DurationInterval = 1;
            MaxPreAlarmTime = 0;
            IsIntervalType = false;
            CanSetPreAlarm = false;
            RepeatIntervalType = RepeatTypes.Hybrid;
            IsWeeklyViewEnabled = true;
            MaxDailyInterval = 1;
            MaxWeeklyInterval = 1;
            StartDateSelectionRange = StartDateTypes.DateOnly;
        }
    }
}
