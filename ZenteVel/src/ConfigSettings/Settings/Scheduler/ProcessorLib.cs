using System;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Conversions shared by the scheduler processors.
    /// </summary>
    public static class ProcessorLib
    {
        /// <summary>
        /// Converts a 12 hour time to minutes from midnight; the inverse of Time12h(int).
        /// </summary>
        /// <param name="Hour">Hour, 1-12; 12 AM is midnight and 12 PM is noon.</param>
        /// <param name="Minutes">Minutes past the hour, 0-59.</param>
        /// <param name="IsPm">AM (false) or PM (true).</param>
        public static int ConvertTgProHrMinAmPmToMinutes(int Hour, int Minutes, bool IsPm)
        {
            return (Hour % 12) * MiscConstants.MinutesPerHour + Minutes + (IsPm ? MiscConstants.MinutesPerDay / 2 : 0);
        }

        /// <summary>
        /// The repeat interval in days, as the exercisers store it: a week counts 7 days.
        /// </summary>
        public static int ConvertIntervalToDays(SettingSchedulerItem Item)
        {
            return Item.IsDaily ? Item.DailyInterval : Item.WeeklyInterval * 7;
        }

        /// <summary>
        /// Builds an exerciser item from its stored values. Any multiple of 7 days is weekly, on
        /// the start date's weekday, as SettingScheduler.Convert_400ExerSch reads the flat
        /// exerciser settings; the inverse of ConvertIntervalToDays.
        /// </summary>
        public static SettingSchedulerItem CreateExerciserItem(SchedulerConfig Config, ISchedulerParent Parent, ICurrentTime Time,
            int StartTime, int Duration, int IntervalDays, DateTime StartDate, int PreAlarm)
        {
            bool IsWeekly = IntervalDays % 7 == 0;
            return new SettingSchedulerItem(Config, Parent, Time, StartTime, Duration, !IsWeekly,
                new int[] { (int)StartDate.DayOfWeek }, IsWeekly ? IntervalDays / 7 : IntervalDays, StartDate)
            {
                PreAlarmTime = PreAlarm
            };
        }
    }
}
