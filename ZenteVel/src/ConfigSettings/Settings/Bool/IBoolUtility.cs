/*
 * Declares a boolean setting's default, option keys, stored value and display index helpers.
 */
namespace ZenteVel.ConfigSettings.Settings.Bool
{
    public interface IBoolUtility
    {
        bool GetDefaultEnabledSel();
        string GetOptionKey(bool option);
        string GetBoolStoreValue(bool last);
        void UpdateDisplayIndex(string index);
    }
}
