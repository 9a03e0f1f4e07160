/*
 * Declares tests of a given Val for equality with any item, or with none.
 */
namespace ZenteVel.DataHandlers
{
    public interface IValListSearch
    {
        bool EqualToAny(Val desiredItems);

        bool NotEqualToAny(Val desiredItems);
    }
}
