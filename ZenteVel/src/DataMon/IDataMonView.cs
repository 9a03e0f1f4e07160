/*
 * Declares the single call that renders a view as a string.
 */
namespace ZenteVel.DataMon
{
    public interface IDataMonView
    {
        string GetViewAsString();
    }
}
