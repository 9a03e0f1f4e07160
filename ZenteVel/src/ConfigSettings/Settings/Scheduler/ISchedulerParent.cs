/*
 * Declares the notices a scheduler item's owner receives: item updated and item removed.
 */
namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    public interface ISchedulerParent
    {
        void ItemUpdate(SettingSchedulerItem Item);

        void Remove(SettingSchedulerItem Scheduler);
    }
}
