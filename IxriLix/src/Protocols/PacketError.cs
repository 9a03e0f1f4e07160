namespace IxriLix.Protocols
{
    /// <summary>
    /// Result of one packet. The first values are numbered as ZalnoRix's BufPacketSendErr, which
    /// is cast to this type; Ok is NoError.
    /// </summary>
    public enum PacketError
    {
        NoError = 0,
        Ok = NoError,
        IoError = 1,
        OpCanceled = 2,
        MiscError = 3,
        NotInit = 4,
        InvalidInput,
        TimeOut,
        Canceled,
        Terminated,
    }
}
