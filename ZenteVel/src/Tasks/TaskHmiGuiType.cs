namespace ZenteVel.Tasks
{
    public enum TaskHmiGuiType
    {
        Custom,
        DeviceUnavailable,
        TopLine,
        // A task's own prompt (TaskBase tags it Custom).
        Progress = Custom
    }
}
