namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Time constants shared by the scheduler classes.
    /// </summary>
    public static class MiscConstants
    {
        public const int MinutesPerHour = 60;

        public const int MinutesPerDay = 24 * MinutesPerHour;
    }
}
