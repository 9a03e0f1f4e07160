/*
 * Start date forms, date alone or with month; DateOnly is the default.
 */
namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    public enum StartDateTypes
    {
        DateOnly,
        DateAndMonth
    }
}
