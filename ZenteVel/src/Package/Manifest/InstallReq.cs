/*
 * Pairs an install level with the comparer that checks a device's firmware; FwManifestDef.Find
 * only evaluates pairs whose level matches the requested one.
 */
namespace ZenteVel.Package.Manifest
{
    public class InstallReq
    {
        private InstallType _Type;
        private IFwInstallCompare _Comparison;

        public InstallReq(InstallType Type, IFwInstallCompare Comparison)
        {
            this._Type = Type;
            this._Comparison = Comparison;
        }

        public InstallType Type => _Type;
        public IFwInstallCompare Comparer => _Comparison;
    }
}
