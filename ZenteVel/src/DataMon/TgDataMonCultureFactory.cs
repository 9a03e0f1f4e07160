/*
 * Creates report views, wrapping each given frame in a new TgDataMonView on every call.
 */
using ZenteVel.DataHandlers;

namespace ZenteVel.DataMon
{
    public class TgDataMonCultureFactory : IDataMonViewFactory
    {
        public IDataMonView CreateDataMonViewHelper(IDataMonGrp frame) => new TgDataMonView(frame);
        public IDataMonView CreateDataMonView(IDataMonGrp frame) => CreateDataMonViewHelper(frame);
    }
}
