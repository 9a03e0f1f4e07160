/*
 * Firmware kinds, bootloader or application; Bootloader is the default.
 */
namespace ZenteVel.Package.Manifest
{
    public enum FwType
    {
        Bootloader,
        App
    }
}
