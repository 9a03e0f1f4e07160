/*
 * Records whether a message was cancelled or which of its three buttons was chosen.
 */
namespace EvlaLinConfigurator.GUI.ViewModels.SettingsTab
{
    public enum MsgUserAction
    {
        Cancel,
        LeftButton, CenterButton, RightButton
    }
}
