/*
 * Declares the single call that supplies a description key.
 */
namespace ZenteVel.ConfigSettings.Settings.TextVisual
{
    public interface ITextVisualSetUtil
    {
        string DescriptionKey();
    }
}
