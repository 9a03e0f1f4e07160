/*
 * Enumerates value kinds, from primitives such as Boolean, Integer, Double and String to domain
 * kinds; members number from zero in declared order, so inserting one renumbers all after it.
 */
namespace ZenteVel.DataHandlers
{
    public enum ValType
    {
        Boolean,
        Integer,
        Double,
        ByteArray,
        String,
        Visibility,
        Actions,
        CultureString,
        UnitType,
        Unit,
        Key,
        CultureEnum,
        J1939Dtc,
        PhysicalQuantity,
        DateTime,
        PermissionCodes,
        ModifyList,
        Geolocation
    }
}
