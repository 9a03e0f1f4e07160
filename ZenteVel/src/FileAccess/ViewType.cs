/*
 * Six view kinds; AppData is zero, so an unassigned ViewType reads as AppData.
 */
namespace ZenteVel.FileAccess
{
    public enum ViewType
    {
        AppData,
        AddonsInstallPath,
        SystemCultures,
        CommonAppSettings,
        Host,
        File
    }
}
