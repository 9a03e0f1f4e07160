/*
 * Declares a string rendering of the view and a Val lookup by PropertyId.
 */
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;

namespace ZenteVel.DataMon
{
    public interface IDataMonSource
    {
        string GetViewAsString();

        Val GetVal(PropertyId property);
    }
}
