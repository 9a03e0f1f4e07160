namespace ZenteVel.Tasks
{
    /// <summary>
    /// Read and write flows run in this order: get info, do the operation, then display.
    /// </summary>
    public enum ITaskType
    {
        GetInfoToReadConfig,
        ReadConfig,
        GetConfig,
        DisplayConfig,
        GetInfoToWriteConfig,
        WriteConfig,
        WriteEeprom,
        CreateConfigSettings,
        EnterProgramMode,
        Program,
        GetInfoToReadEventLog,
        ReadEventLog,
        DisplayEventLog,
        SetTime,
        SetDate,
        Reset,
        ReadEeprom,
        ReadAllBlocks,
        WriteBlocks,
        GetRawData,
        EraseEeprom,
        EraseBlocks,
        // The names the program's tasks use for the same jobs: raw reads of the given memory,
        // settings writes, raw writes of the preceding task's data.
        Read = ReadAllBlocks,
        ReadReport = ReadAllBlocks,
        Write = WriteEeprom,
        WriteDevice = WriteEeprom,
        EepromWrite = WriteBlocks,
        EnterDfuMode = EnterProgramMode,
        UpgradeFirmware = Program,
        PrimaryLogRead = ReadEventLog,
        StoreClockTime = SetTime,
        StoreClockDate = SetDate,
        ResetDevice = Reset
    }
}
