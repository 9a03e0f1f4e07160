/*
 * Declares creating a fresh IZip object.
 */
namespace ZenteVel.FileAccess
{
    public interface IZipFactory
    {
        IZip Create();
    }
}
