/*
 * Declares the single call that supplies a ConfigXmlInfo.
 */
using ZenteVel.ConfigMng;

namespace ZenteVel.Tasks
{
    public interface ITaskSource
    {
        ConfigXmlInfo GetConfigInfo();
    }
}
