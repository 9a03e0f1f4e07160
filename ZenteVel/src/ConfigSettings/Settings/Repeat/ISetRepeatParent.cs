/*
 * Declares removal of a SettingRepeatGroupItem through the object implementing it.
 */
namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    public interface ISetRepeatParent
    {
        void Remove(SettingRepeatGroupItem Item);
    }
}
