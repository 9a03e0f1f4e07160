/*
 * Controller state in three steps: absent, faulty, or ready.
 */
namespace EvlaLinConfigurator.Main.Tasks.InfoDfu
{
    public enum DeviceState
    {
        NotPresent,
        Problem,
        Ready
    }
}
