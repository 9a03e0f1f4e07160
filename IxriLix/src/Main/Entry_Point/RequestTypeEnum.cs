namespace IxriLix.Main.Entry_Point
{
    /// <summary>
    /// What a DataRequest asks of the device. The application's names (Read, Write, Dfu) are the
    /// same values as the driver's.
    /// </summary>
    public enum RequestTypeEnum
    {
        ReadMem,
        Read = ReadMem,
        WriteMem,
        Write = WriteMem,
        ResetDevice,
        EnterDfu,
        Dfu = EnterDfu,
        ChangeTime,
        ChangeDate,
        FetchDeviceData,
        EraseEeprom,
        EraseCustomerBlocks,
    }
}
