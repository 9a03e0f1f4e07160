/*
 * Two orderings, First and Last; First is the default.
 */
namespace ZenteVel.Memory
{
    public enum MSBEnum
    {
        First,
        Last
    }
}
