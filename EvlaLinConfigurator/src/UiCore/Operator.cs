/*
 * Comparison kinds: None, equal or not equal to one value, or equal or not equal to any of
 * several.
 */
namespace EvlaLinConfigurator.UiCore
{
    internal enum Operator
    {
        None,
        Equal,
        NotEqual,
        EqualToAny,
        NotEqualToAny
    }
}
