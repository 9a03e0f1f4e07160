namespace ZenteVel.Tasks
{
    public enum TaskHmiMode
    {
        Activate,
        Dismiss
    }
}
