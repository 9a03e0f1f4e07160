/*
 * Kinds of physical quantity; None is first, so it is the default.
 */
namespace ZenteVel.DataHandlers
{
    public enum UnitType
    {
        None,
        Temperature,
        Pressure,
        Level,
        Voltage,
        Current,
        Length,
        Speed
    }
}
