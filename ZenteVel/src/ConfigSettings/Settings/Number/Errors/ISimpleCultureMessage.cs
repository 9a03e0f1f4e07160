/*
 * Declares a single call that returns a message text.
 */
namespace ZenteVel.ConfigSettings.Settings.Number.Errors
{
    public interface ISimpleCultureMessage
    {
        string GetMessage();
    }
}
