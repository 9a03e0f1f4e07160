namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// TgWeekSchWOptions: the TgWeekSch slots with a resume flag, so the same limits.
    /// </summary>
    public class TgWeekSchWOptsConfigData : TgSchConfigData
    {
    }
}
