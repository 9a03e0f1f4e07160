/*
 * Declares the list of setting keys a unit coordinator works on.
 */
using System.Collections.Generic;

namespace ZenteVel.Units
{
    public interface IUnitCoordinatorUtil
    {
        List<string> GetSettingKeys();
    }
}
