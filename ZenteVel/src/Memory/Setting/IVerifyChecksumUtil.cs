/*
 * Declares the key naming which checksum generator to verify against.
 */
namespace ZenteVel.Memory.Setting
{
    public interface IVerifyChecksumUtil
    {
        string GetChecksumGeneratorKey();
    }
}
