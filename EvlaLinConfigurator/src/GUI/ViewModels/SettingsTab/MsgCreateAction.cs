/*
 * A two-way choice between showing a message and removing it.
 */
namespace EvlaLinConfigurator.GUI.ViewModels.SettingsTab
{
    public enum MsgCreateAction
    {
        Show, Remove
    }
}
