/*
 * Declares a scheduler setting's type name and its ICurrentTime clock source.
 */
namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    public interface ISettingSchedulerUtil
    {
        string GetTypeName();

        ICurrentTime Time { get; }
    }
}
