/*
 * Declares converting a double between named units, returning success with the result via out.
 */
namespace ZenteVel.Units
{
    public interface IUnitSource
    {
        bool ConvertUnits(double ValToConvert, string UnitFrom, string UnitTo, out double Output);
    }
}
