/*
 * Declares cutting a string down to an allowed width.
 */
namespace ZenteVel.ConfigSettings.Settings.Text
{
    public interface ITextCharMaxWidth
    {
        string Truncate(string Chars);
    }
}
