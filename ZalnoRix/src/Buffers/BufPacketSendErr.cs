namespace ZalnoRix.Buffers
{
    /// <summary>
    /// Errors returned by SendPacket
    /// </summary>
    public enum BufPacketSendErr
    {
        /// <summary>
        /// Only NoError means the packet was sent.
        /// </summary>
        NoError = 0,        /// No Errors in Transfer
        IoError,            /// Transfer Usb I/O Error
        OpCanceled,         /// Operation was Canceled.
        MiscError,          /// Some Other Error.
        NotInit,             /// USB Device wasn't Initialized.
    }
}
