using System;

namespace ZalnoRix.Buffers
{
    /// <summary>
    /// Buffer to use in IO.
    /// </summary>
    public interface IBuffer
    {
        /// <summary>
        /// Initializes the buffer.
        /// </summary>
        /// <param name="InitString">String to Identify the device the buffer is connecting to.</param>
        bool Init(string InitString);

        /// <summary>
        /// Cleans up the buffer.
        /// </summary>
        void Terminate();

        /// <summary>
        /// Sets an event notifier when a packet it sent or recieved.
        /// </summary>
        /// <param name="Notifier">Method to call.</param>
        void SetNotifyAction(Action Notifier);

        /// <summary>
        /// Returns false when no byte is waiting.
        /// </summary>
        bool GetByte(out byte oneByte);
        int GetNumOfBytesInRxBuffer();

        BufPacketSendErr SendPacket(byte[] packet);

        void ClearBuffer();

        /// <summary>
        /// Raised when a send fails, carrying the error code.
        /// </summary>
        event EventHandler<IBufferErrorEventArgs> SendError;
    }

    public class IBufferErrorEventArgs : EventArgs
    {
        public IBufferErrorEventArgs(BufPacketSendErr ErrorMsg)
        {
            Error = ErrorMsg;
        }

        public BufPacketSendErr Error { get; private set; }
    }
}
