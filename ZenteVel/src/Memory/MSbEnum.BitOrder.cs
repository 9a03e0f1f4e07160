/*
 * Bit order choice, bit0 or bit7; a separate type from MSBEnum, since C# names are case-sensitive.
 */
namespace ZenteVel.Memory
{
    public enum MSbEnum
    {
        bit0,
        bit7
    }
}
