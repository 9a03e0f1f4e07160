/*
 * Install urgency in declared order from Optional, 0, to Required, 3.
 */
namespace ZenteVel.Package.Manifest
{
    public enum InstallType
    {
        Optional,
        Recommended,
        StronglyRecommended,
        Required
    }
}
