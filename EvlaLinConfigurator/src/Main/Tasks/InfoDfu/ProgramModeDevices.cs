/*
 * Count of devices found in program mode, in three buckets: none, one, or several.
 */
namespace EvlaLinConfigurator.Main.Tasks.InfoDfu
{
    public enum ProgramModeDevices
    {
        None,
        One, 
        MoreThanOne
    }
}
