/*
 * Lists four repeat modes; Daily is first, so it is the default value.
 */
namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    public enum RepeatTypes
    {
        Daily,
        Hybrid,
        Weekly,
        Interval
    }
}
