/*
 * Supplies ProDataMonView instances through IDataMonViewFactory; CreateDataMonView only forwards
 * the frame to the public helper.
 */
namespace ZenteVel.DataMon
{
    public class ProDataMonCultureFactory : IDataMonViewFactory
    {
        public IDataMonView CreateDataMonViewHelper(IDataMonGrp frame)
        {
            return new ProDataMonView(frame);
        }
        public IDataMonView CreateDataMonView(IDataMonGrp frame)
        {
            return CreateDataMonViewHelper(frame);
        }
    }
}
