/*
 * Two visibility states; Visible is zero, so it is the default.
 */
namespace ZenteVel.DataHandlers
{
    public enum Visibility
    {
        Visible,
        Hidden
    }
}
