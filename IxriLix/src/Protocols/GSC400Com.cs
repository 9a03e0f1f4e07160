/*
 * Talks to a device through an IBuffer with framed packets. A STA_STO byte opens and closes each
 * frame, STA_STO or ESC bytes inside the frame travel as two-byte ESC sequences, and a one-byte
 * sum checksum sits just before the closing byte. SendPacket builds and escapes the frame and
 * sends it. The buffer's notify callback, RxService, feeds each incoming byte to the ProcessBuffer
 * state machine, which unescapes into _RecieveBuffer and passes each closed frame to ProcessPacket
 * for checks against the sent packet. A non-null _SentPacketCopy marks a request as outstanding; a
 * reply, a timeout or a cancel clears it and completes the shared TaskCompletionSource. Create or
 * Init must run first.
 */
using IxriLix.Main;
using IxriLix.Main.Logging;
using ZalnoRix.Buffers;
using ZalnoRix.Main;
using ZenteVel.Logging;
using ZenteVel.Memory;
using Entry_Point = IxriLix.Main.Entry_Point;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace IxriLix.Protocols
{
    internal class GSC400Com : IProtocol
    {
        /// <summary>
        /// Holds the unescaped frame. ProcessBuffer stops storing at 62 bytes before the end byte,
        /// so at most 63 bytes are written here.
        /// </summary>
        private byte[] _RecieveBuffer = new byte[128];
        private const int TIME_OUT_MS = 1400;

        /// <summary>
        /// Command bytes at index 1. READ_DATA is sent for any request type other than ReadMem and
        /// WriteMem.
        /// </summary>
        private const byte READ_SETTINGS = 0x04;
        private const byte WRITE_SETTINGS = 0x5A;
        private const byte READ_DATA = 0x10;

        private const int STA_STO = 0xC0;
        private const int ESC = 0xDB;
        private const int ESC_END = 0xDC;
        private const int ESC_ESC = 0xDD;

        private object _CriticalSection = new object();
        private IBuffer _Buffer;
        /// <summary>
        /// The next write index in _RecieveBuffer; it is reset whenever a frame ends, is dropped or
        /// times out.
        /// </summary>
        private int _RecieveHeadPointer;
        /// <summary>
        /// Starts at NoStartByte, the enum's first value.
        /// </summary>
        private PacketStatusEnum _PacketStatus;
        private Timer _TimeOut;

        /// <summary>
        /// The unescaped copy of the packet being sent, kept for reply checks; it also serves as
        /// the busy flag.
        /// </summary>
        private byte[] _SentPacketCopy;
        private DataSegment _RecievedDataSegment;

        private TaskCompletionSource<PacketError> _Tcs;


        #region Init

        internal static GSC400Com Create(IBuffer buf)
        {
            GSC400Com comm = new GSC400Com();
            comm.PrivateInit(buf);
            return comm;
        }

        private void PrivateInit(IBuffer buffer)
        {
            _Buffer = buffer;
            _Buffer.SetNotifyAction(RxService);
            _TimeOut = new Timer(TimeOutEvent, null, Timeout.Infinite, Timeout.Infinite);
        }
        #endregion

        #region Time Out Functions

        /// <summary>
        /// Runs on a timer thread and resets the receiver the same way CancelPacket does.
        /// </summary>
        private void TimeOutEvent(object state)
        {
            //Cancel packet and notify corresponding packet function of the error.
            RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "GSC400Com>TimeOutEvent.");
            lock (_CriticalSection)
            {
                if (_SentPacketCopy == null) //Check to see if a packet is actually being processed.
                {
                    RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "GSC400Com>TimeOutEvent: no packet is currently being processed.");
                    return;
                }
                // Cleared as CancelPacket clears it, but the task ends as TimeOut, not Canceled.
                _Buffer.ClearBuffer();
                _RecieveHeadPointer = 0;
                _PacketStatus = PacketStatusEnum.NoStartByte;
                _SentPacketCopy = null;
                _Tcs.TrySetResult(PacketError.TimeOut);
            }
        }
        #endregion

        #region Protocol Functions

        /// <summary>
        /// The segment address comes from bytes 3 and 4 and its length from byte 2.
        /// </summary>
        private void NotifyReciever(byte[] packet, Entry_Point.RequestTypeEnum RequestType, PacketError Error)
        {
            _RecievedDataSegment = new DataSegment(packet[3] * 256 + packet[4], packet[2], GetDataBytes(ref packet));
            _Tcs.TrySetResult(PacketError.NoError);
        }

        /// <summary>
        /// Every command except WRITE_SETTINGS maps to ReadMem.
        /// </summary>
        private Entry_Point.RequestTypeEnum RequestType(byte command)  //Converts command bit to a request type
        {
            if (command == READ_SETTINGS)
            {
                return Entry_Point.RequestTypeEnum.ReadMem;
            }
            else if (command == WRITE_SETTINGS)
            {
                return Entry_Point.RequestTypeEnum.WriteMem;
            }
            else
            {
                return Entry_Point.RequestTypeEnum.ReadMem;
            }
        }

        /// <summary>
        /// While idle, the bytes are left in the buffer and the next send clears them. Otherwise
        /// every available byte is drained through the state machine one at a time.
        /// </summary>
        private void RxService()
        {
            if (_SentPacketCopy == null)
            {
                return;
            }

            while (_Buffer.GetNumOfBytesInRxBuffer() > 0)
            {
                byte dataRec;
                if (_Buffer.GetByte(out dataRec))
                {
                    ProcessBuffer(dataRec);
                }
            }
        }

        /// <summary>
        /// For the bytes STA_STO, 0x5A, ESC, ESC_END, STA_STO, the buffer holds STA_STO, 0x5A,
        /// STA_STO, STA_STO. That is 4 bytes, fewer than 7, so the frame is dropped.
        /// </summary>
        private void ProcessBuffer(byte ByteRecieved)
        {
            switch (_PacketStatus)
            {
                case PacketStatusEnum.NoStartByte:
                    // Bytes arriving before a start byte are discarded.
                    if (ByteRecieved == STA_STO)
                    {
                        _RecieveBuffer[_RecieveHeadPointer] = ByteRecieved;
                        _RecieveHeadPointer++;
                        _PacketStatus = PacketStatusEnum.NoEndByte;
                    }
                    break;
                case PacketStatusEnum.NoEndByte:
                    // A closing byte ends the frame, and frames shorter than the 7-byte overhead
                    // are dropped. The machine then waits for a new start byte, so a closing byte
                    // never also opens the next frame.
                    if (ByteRecieved == STA_STO)
                    {
                        _RecieveBuffer[_RecieveHeadPointer] = ByteRecieved;
                        _RecieveHeadPointer++;
                        if (_RecieveHeadPointer >= 7) //Minimum length of 7
                        {
                            ProcessPacket();
                        }
                        _RecieveHeadPointer = 0;
                        _PacketStatus = PacketStatusEnum.NoStartByte;

                    }
                    else if (_RecieveHeadPointer >= 62)  //Longer than a 56-byte data reply (62 bytes before the end byte) is invalid.
                    {
                        // The rest of the frame is ignored until the next STA_STO, which only
                        // resets the machine; a further STA_STO must open the next frame.
                        _PacketStatus = PacketStatusEnum.InvalidPacket;
                    }
                    else if (ByteRecieved == ESC)
                    {
                        _PacketStatus = PacketStatusEnum.EscInPacket;
                    }
                    else
                    {
                        _RecieveBuffer[_RecieveHeadPointer] = ByteRecieved;
                        _RecieveHeadPointer++;
                    }
                    break;
                case PacketStatusEnum.EscInPacket:
                    // ESC_END stands for a STA_STO data byte and ESC_ESC for an ESC data byte.
                    if (ByteRecieved == ESC_END)
                    {
                        _RecieveBuffer[_RecieveHeadPointer] = STA_STO;
                        _RecieveHeadPointer++;
                        _PacketStatus = PacketStatusEnum.NoEndByte;
                    }
                    else if (ByteRecieved == ESC_ESC)
                    {
                        _RecieveBuffer[_RecieveHeadPointer] = ESC;
                        _RecieveHeadPointer++;
                        _PacketStatus = PacketStatusEnum.NoEndByte;

                    }
                    else if (ByteRecieved == STA_STO)
                    {
                        // A frame byte right after ESC abandons the current frame.
                        _RecieveHeadPointer = 0;
                        _PacketStatus = PacketStatusEnum.NoStartByte;
                    }
                    else
                    {
                        _RecieveHeadPointer = 0;
                        _PacketStatus = PacketStatusEnum.InvalidPacket;
                    }
                    break;
                case PacketStatusEnum.InvalidPacket:
                    if (ByteRecieved == STA_STO)
                    {
                        _PacketStatus = PacketStatusEnum.NoStartByte;
                        _RecieveHeadPointer = 0;
                    }
                    break;
                case PacketStatusEnum.PacketComplete:
                    break;
            }
        }
        /// <summary>
        /// A frame that fails the checks is dropped silently and the timer keeps running, so the
        /// request waits for another frame or times out.
        /// </summary>
        private void ProcessPacket()
        {
            byte[] packetRecieved = new byte[_RecieveHeadPointer];

            for (int i = 0; i < packetRecieved.Length; i++)
            {
                packetRecieved[i] = _RecieveBuffer[i];
            }

            if (VerifyPacket(ref packetRecieved)) //Check and see if packet is valid.
            {
                _TimeOut.Change(Timeout.Infinite, Timeout.Infinite); //Cancel Timeout
                _SentPacketCopy = null;
                NotifyReciever(packetRecieved, RequestType(packetRecieved[1]), PacketError.NoError); //Notify reciever with the correct error code.
                return;
            }
        }

        /// <summary>
        /// Returns null for length 0; otherwise copies packet[2] bytes starting at index 5.
        /// </summary>
        private byte[] GetDataBytes(ref byte[] packet)
        {
            if (packet[2] == 0)
            {
                return null;
            }

            byte[] dataBytes = new byte[packet[2]];
            for (byte i = 0; i < packet[2]; i++)
            {
                dataBytes[i] = packet[i + 5];
            }
            return dataBytes;
        }

        /// <summary>
        /// Every check runs and any failure makes the frame invalid. For example, a 10-byte frame
        /// must carry length 3 at index 2.
        /// </summary>
        private bool VerifyPacket(ref byte[] packet)
        {
            bool isValid = true;

            if (packet[1] != READ_SETTINGS && packet[1] != WRITE_SETTINGS && packet[1] != READ_DATA)
            {
                isValid = false;
            }

            if (_SentPacketCopy[1] != packet[1])
            {
                isValid = false;
            }

            if (packet[2] != packet.Length - 7) //7 is the overhead of data in the packet: 2 STA_STO, length, Command, Address(2), Checksum
            {
                isValid = false;
            }

            // The checksum uses the same sum as outgoing packets and sits at Length − 2.
            if (CreateChecksum(packet) != packet[packet.Length - 2])
            {
                isValid = false;
            }

            if (packet[1] == READ_SETTINGS)
            {
                // The read count was sent as the single data byte at index 5, so the reply must
                // carry exactly that many bytes.
                if (!VerifyReadEeprom(ref packet))
                {
                    isValid = false;
                }
            }
            else if (packet[1] == WRITE_SETTINGS)
            {
                // A write reply must equal the sent unescaped packet byte for byte.
                if (!VerifyWriteEeprom(ref packet))
                {
                    isValid = false;
                }
            }
            else
            {
                // READ_DATA replies must carry exactly 44 data bytes.
                if (!VerifyReadData(ref packet))
                {
                    isValid = false;
                }
            }

            return isValid;
        }

        private bool VerifyReadEeprom(ref byte[] packet)
        {
            //Check to see if read length is the same as the request
            if (_SentPacketCopy[5] == packet[2])
            {
                return true;
            }
            return false;
        }

        private bool VerifyWriteEeprom(ref byte[] packet)
        {
            if (_SentPacketCopy != null && _SentPacketCopy.SequenceEqual(packet))
            {
                return true;
            }
            return false;
        }

        private bool VerifyReadData(ref byte[] packet)
        {
            //Read data has a know length. In the event we have multiple registered devices and multiple identical serial ports
            //This checks to see if we communicated with the correct device type.
            if ((packet.Length - 7) == 44) //Total expected length of read data is 44 bytes.
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Low Level Functions

        /// <summary>
        /// Writing 0x11 and 0x22 at address 0x0102 gives STA_STO 5A 02 01 02 11 22 92 STA_STO. The
        /// checksum 0x92 is 0x5A+2+1+2+0x11+0x22 = 146.
        /// </summary>
        private PacketError SendPacket(byte command, long address, byte length, byte[] data)
        {
            byte[] packet = new byte[length + 7];

            if (_SentPacketCopy != null)
            {
                // Rejects the send while another request is outstanding.
                return PacketError.MiscError; //We are already busy with something else..
            }

            packet[0] = STA_STO;
            packet[length + 6] = STA_STO;

            packet[1] = command;
            packet[2] = length;

            // Convert.ToByte throws OverflowException outside 0..255, so addresses must lie in
            // 0..65535.
            packet[3] = System.Convert.ToByte(address / 256);
            packet[4] = System.Convert.ToByte(address % 256);

            // data must hold at least length bytes.
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    packet[5 + i] = data[i];
                }
            }

            // The checksum is computed over the unescaped bytes, before escaping.
            packet[length + 5] = CreateChecksum(packet);
            var stuffedPacket = EscapePacket(packet);

            _Buffer.ClearBuffer(); //ensure the buffer is clear. WE ONLY ACCEPT ONE COMMAND AT A TIME AND DEMAND A RESPONSE
            // The copy is recorded before sending so that a fast reply passes RxService's busy
            // check; the timer is armed only after a successful send.
            _SentPacketCopy = packet;
            var pktErr = _Buffer.SendPacket(stuffedPacket);
            if (pktErr == BufPacketSendErr.NoError)
            {
                _TimeOut.Change(TIME_OUT_MS, Timeout.Infinite);
            }
            else
            {
                _SentPacketCopy = null;
            }
            // Converts by numeric enum value.
            return (PacketError)pktErr;
        }

        /// <summary>
        /// Sums bytes 1 through Length − 3, leaving out the start byte, the checksum slot and the
        /// end byte, and keeps the sum modulo 256.
        /// </summary>
        private byte CreateChecksum(byte[] bytes)
        {
            int checkSum = 0;
            for (int i = 1; i < bytes.Length - 2; i++)
            {
                checkSum += bytes[i];
            }

            checkSum = checkSum % 256;

            return System.Convert.ToByte(checkSum);
        }

        /// <summary>
        /// The first and last bytes are copied unchanged. Each inner STA_STO or ESC grows by one
        /// byte; an inner ESC, for instance, becomes ESC, ESC_ESC.
        /// </summary>
        private byte[] EscapePacket(byte[] packet)
        {
            int numToStuff = 0;
            for (int i = 1; i < packet.Length - 1; i++)
            {
                if (packet[i] == STA_STO || packet[i] == ESC)
                {
                    numToStuff += 1;
                }
            }

            byte[] stuffedPacket = new byte[packet.Length + numToStuff];

            //Transfer STA/STO bytes
            stuffedPacket[0] = packet[0];
            stuffedPacket[stuffedPacket.Length - 1] = packet[packet.Length - 1];

            int packetPointer = 1;

            for (int i = 1; i < packet.Length - 1; i++)
            {
                if (packet[i] == STA_STO)
                {
                    stuffedPacket[packetPointer] = ESC;
                    packetPointer++;
                    stuffedPacket[packetPointer] = ESC_END;
                }
                else if (packet[i] == ESC)
                {
                    stuffedPacket[packetPointer] = ESC;
                    packetPointer++;
                    stuffedPacket[packetPointer] = ESC_ESC;
                }
                else
                {
                    stuffedPacket[packetPointer] = packet[i];
                }
                packetPointer++;
            }
            return stuffedPacket;
        }

        #endregion

        #region IProtocol Implementation
        public void Init(IBuffer Buffer)
        {
            PrivateInit(Buffer);
        }

        /// <summary>
        /// Stops the timer and terminates the buffer, but a pending task is left uncompleted.
        /// </summary>
        public void Terminate()
        {
            lock (_CriticalSection)
            {
                _TimeOut.Change(Timeout.Infinite, Timeout.Infinite);
                _TimeOut.Dispose();
                _Buffer.Terminate();
            }
        }

        /// <summary>
        /// Sends read/write command.
        /// </summary>
        /// <param name="ReadWriteAction"></param>
        /// <param name="MsToSend"></param>
        /// <returns></returns>
        public Task<PacketError> SendPacket(Entry_Point.RequestTypeEnum ReadWriteAction, MemSegment MsToSend)
        {
            // Returns null while busy. For ReadMem and WriteMem, MsToSend must not be null because
            // it is dereferenced.
            if (_SentPacketCopy != null)
            {
                RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "GSC400Com>SendPacket: waiting for msg.");
                return null;
            }

            _Tcs = new TaskCompletionSource<PacketError>();

            byte command;
            byte length;
            long address;
            byte[] data;

            //Create packet parameterss
            if (ReadWriteAction == Entry_Point.RequestTypeEnum.ReadMem)
            {
                command = GSC400Com.READ_SETTINGS;
                length = 0x01;
                address = MsToSend.Data.StartAddress;
                // A read sends one data byte holding the number of bytes requested.
                data = new byte[] { (byte)MsToSend.Data.Length };
            }
            else if (ReadWriteAction == Entry_Point.RequestTypeEnum.WriteMem)
            {
                command = GSC400Com.WRITE_SETTINGS;
                length = (byte)MsToSend.Data.Length;
                address = MsToSend.Data.StartAddress;
                data = MsToSend.Data.Bytes;
            }
            else
            {
                // The length is zero, so the single data byte is never copied.
                command = GSC400Com.READ_DATA;
                length = 0x00;
                address = 0;
                data = new byte[] { 0x00 };
            }

            //Send packet
            PacketError err = SendPacket(command, address, length, data);

            if (err != PacketError.NoError)
            {
                // A failed send completes the task at once with that error.
                _Tcs.TrySetResult(err);
            }

            return _Tcs.Task;
        }

        /// <summary>
        /// Gets data from last completed transaction.
        /// </summary>
        public DataSegment GetData()
        {
            return _RecievedDataSegment;
        }

        /// <summary>
        /// Cancels current ongoing transaction.
        /// </summary>
        public void CancelPacket()
        {
            // Has an effect only while a request is outstanding; it resets the receiver and ends
            // the task as Canceled.
            lock (_CriticalSection)
            {
                if (_SentPacketCopy == null) //Make sure we are actually recieving a packet.
                {
                    RcDLog.Logger.LogEvent(LogEventType.Emergency, 0, "GSC400>CancelPacket. No packet in progress");
                    return;
                }

                _TimeOut.Change(Timeout.Infinite, Timeout.Infinite);
                _Buffer.ClearBuffer();
                _RecieveHeadPointer = 0;
                _PacketStatus = PacketStatusEnum.NoStartByte;
                _SentPacketCopy = null;

                RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "GSC400>CancelPacket.");

                _Tcs.TrySetResult(PacketError.Canceled);
            }
        }
        #endregion

        #region Enums

        enum PacketStatusEnum
        {
            NoStartByte,
            NoEndByte,
            EscInPacket,
            PacketComplete,
            InvalidPacket
        }

        enum RxPacketCompleteEnum
        {
            Valid,
            NoStartByte,
            NoEndByte,
            Invalid_TooSmall, //Packet does not have the required header
            Invalid_TooLarge, //Packet is larger than the max size
            Invalid_TooManyBytes //Packet has more data than indicated in the header.
        }

        #endregion
    }
}
