namespace ZenteVel.Tasks
{
    public enum TaskHmiGuiType
    {
        Custom,
        DeviceUnavailable
    }
}
