/*
 * Memory entry kinds; Mem is first, so it is the default.
 */
namespace ZenteVel.Memory
{
    public enum EMemType
    {
        Mem,
        Keyval,
        TestCmd
    }
}
