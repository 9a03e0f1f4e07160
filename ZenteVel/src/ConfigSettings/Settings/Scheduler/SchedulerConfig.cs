namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// The limits of one scheduler type, as the device stores it. Each type's config class sets
    /// every value in its constructor; callers only read them.
    /// </summary>
    public abstract class SchedulerConfig
    {
        /// <summary>
        /// Start times are rounded to a multiple of this many minutes; must not be 0.
        /// </summary>
        public int StartTimeResolution { get; protected set; }

        /// <summary>
        /// Shortest duration in minutes.
        /// </summary>
        public int DurationMin { get; protected set; }

        /// <summary>
        /// Longest duration in minutes.
        /// </summary>
        public int DurationMax { get; protected set; }

        /// <summary>
        /// Durations are rounded to a multiple of this many minutes; must not be 0.
        /// </summary>
        public int DurationInterval { get; protected set; }

        /// <summary>
        /// Longest pre-alarm in minutes; 0 when the type has no pre-alarm.
        /// </summary>
        public int MaxPreAlarmTime { get; protected set; }

        /// <summary>
        /// True when each item carries a repeat interval and a start date.
        /// </summary>
        public bool IsIntervalType { get; protected set; }

        /// <summary>
        /// True when each item carries a pre-alarm time.
        /// </summary>
        public bool CanSetPreAlarm { get; protected set; }

        /// <summary>
        /// How the device's slots are spent, see SettingScheduler.UnitAllotment.
        /// </summary>
        public RepeatTypes RepeatIntervalType { get; protected set; }

        /// <summary>
        /// False for daily-only types: new items are then forced to daily.
        /// </summary>
        public bool IsWeeklyViewEnabled { get; protected set; }

        /// <summary>
        /// Largest daily repeat interval in days.
        /// </summary>
        public int MaxDailyInterval { get; protected set; }

        /// <summary>
        /// Largest weekly repeat interval in weeks.
        /// </summary>
        public int MaxWeeklyInterval { get; protected set; }

        /// <summary>
        /// Whether the device stores the start date's day only (a month to choose from) or day
        /// and month (a year to choose from).
        /// </summary>
        public StartDateTypes StartDateSelectionRange { get; protected set; }
    }
}
