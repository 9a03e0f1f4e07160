/*
 * Declares a text setting's width truncator, default value, maximum length and display index
 * update.
 */
namespace ZenteVel.ConfigSettings.Settings.Text
{
    public interface ISettingTextUtil
    {
        ITextCharMaxWidth GetTextLen();

        string GetDefaultEnabledSel();

        int GetMaxLength();

        void UpdateDisplayIndex(string Index);
    }
}
