namespace IxriLix.Main.Sch.Library
{
    /// <summary>
    /// How a packet is paced: a read, the read that verifies a write, or a write.
    /// </summary>
    public enum ReadWriteType
    {
        Read,
        ReadVerify,
        Write,
    }
}
