/*
 * Declares building an IDataMonView from a given IDataMonGrp.
 */
namespace ZenteVel.DataMon
{
    public interface IDataMonViewFactory
    {
        IDataMonView CreateDataMonView(IDataMonGrp frame);
    }
}
