/*
 * Declares lookups of a Val by string key or by PropertyId.
 */
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;

namespace ZenteVel.DataMon
{
    public interface IDataMonGrp
    {
        Val GetDataParameter(string key);

        Val GetVal(PropertyId prop);
    }
}
