/*
 * Tells whether a host action is a read or a write.
 */
namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    internal enum HostAction
    {
        Read,
        Write
    }
}
