/*
 * Declares the single call that supplies an IMemChecksum description.
 */
using ZenteVel.Memory.Checksum;

namespace ZenteVel.Memory.Setting
{
    public interface IChecksumGeneratorUtil
    {
        IMemChecksum GetChecksumInfo();
    }
}
