/*
 * Holds a decimal minimum, maximum and increment as a value type, so assignment copies all three
 * fields.
 */
namespace ZenteVel.ConfigSettings.Settings.Number
{
    public struct MmiEntry
    {
        public decimal Min;
        public decimal Max;
        public decimal Increment;
    }
}
