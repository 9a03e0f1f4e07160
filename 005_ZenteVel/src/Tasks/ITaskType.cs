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
        Reset
    }
}
