namespace IxriLix.Device_Factory
{
    /// <summary>
    /// How a request ended or stands. Success, OK and Ok are one value, as are Error and Fail.
    /// </summary>
    public enum MessageUpdateType
    {
        Success,
        OK = Success,
        Ok = Success,
        Error,
        Fail = Error,
        Paused,
        Resumed,
        InBoot,
        UnkownDevice,
    }
}
