/*
 * Declares comparing DeviceFwSpecs, giving an FwInstallCompareRetVal result.
 */
namespace ZenteVel.Package.Manifest
{
    public interface IFwInstallCompare
    {
        FwInstallCompareRetVal Compare(DeviceFwSpecs FwSpecs);
    }
}
