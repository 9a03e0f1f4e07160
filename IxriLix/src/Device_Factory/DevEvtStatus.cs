namespace IxriLix.Device_Factory
{
    /// <summary>
    /// A device's change as reported to the factory; Inserted and Changed are the application's
    /// names for Added and Update.
    /// </summary>
    public enum DevEvtStatus
    {
        Added,
        Inserted = Added,
        Update,
        Changed = Update,
        Removed,
    }
}
