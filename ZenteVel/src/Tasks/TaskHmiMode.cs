namespace ZenteVel.Tasks
{
    public enum TaskHmiMode
    {
        Activate,
        Dismiss,
        GuiMessageDisableCancel,
        GuiMessageEnableCancel,
        // The names the program's tasks use for showing and removing a prompt.
        Add = Activate,
        Start = Activate,
        Remove = Dismiss,
        Stop = Dismiss
    }
}
