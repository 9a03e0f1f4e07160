namespace IxriLix.Main.Entry_Point
{
    /// <summary>
    /// The value is the Scheduler's queue index: 0 is served first, and only queue 2 hears of
    /// pauses. Priority1 marks the driver's own requests, so it is Driver.
    /// </summary>
    public enum PriorityEnum
    {
        Driver = 0,
        Priority1 = Driver,
        Normal = 1,
        Low = 2,
    }
}
