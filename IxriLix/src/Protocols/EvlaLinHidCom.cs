/*
 * Exchanges fixed-size packets with a device through an IBuffer, one request at a time. Each
 * request becomes a 31-byte packet: address high and low bytes at 3 and 4, command at 5, length at
 * 6 and data from 7. The device answers with a 63-byte reply, which the buffer's notify callback
 * reads and checks against the packet that was sent. The sending thread, the receive callback, the
 * timeout timer and CancelPacket share _WaitingForMessage, the timer and a TaskCompletionSource,
 * and each of them settles the task through TrySetResult. Init must run before SendPacket, and
 * GetData returns the segment parsed from the last accepted reply.
 */
using IxriLix.Main;
using IxriLix.Main.Logging;
using ZalnoRix.Buffers;
using ZalnoRix.Main;
using ZenteVel.Logging;
using ZenteVel.Memory;
using Entry_Point = IxriLix.Main.Entry_Point;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace IxriLix.Protocols
{

    internal class EvlaLinHidCom : IProtocol
    {
        /// <summary>
        /// Serializes RxServiceEvent, TimeOutEvent, CancelPacket, Terminate and the arming step in
        /// SendPacket, so that only one of them resets the request state at a time.
        /// </summary>
        private object _CriticalSection = new object();

        //Dfine command bits
        private const int READ_PACKET_SIZE = 63;
        /// <summary>
        /// Every outgoing packet is this size, and 7 of its bytes are header, so at most 24 data
        /// bytes fit; replies are READ_PACKET_SIZE (63) bytes.
        /// </summary>
        private const int WRITE_PACKET_SIZE = 31;

        /// <summary>
        /// Command bytes go at index 5 and the reply must echo the same byte; section 0 selects the
        /// EEPROM commands and section 1 the backup-domain commands.
        /// </summary>
        private const byte READ_EEPROM = 0xA0;
        private const byte WRITE_EEPROM = 0xA3;

        private const byte READ_BACKUP_DOMAIN = 0xA1;
        private const byte WRITE_BACKUP_DOMAIN = 0xA4;

        private const byte READ_KEY_VALUE = 0xA2;
        private const byte WRITE_KEY_VALUE = 0xA5;

        /// <summary>
        /// Test packets carry a sub-command at their last index in place of an address and a
        /// length.
        /// </summary>
        private const byte TEST_COMMAND = 0xE1;

        //test commands
        private const byte TS_RESET_DEVICE = 0x88;
        /// <summary>
        /// CreateTestPacket writes these sub-commands at the end of the packet; the time and date
        /// commands add three value bytes in front of them.
        /// </summary>
        private const byte TS_DFU = 0x99;
        private const byte TS_TIME = 0x72;
        private const byte TS_DATE = 0x75;

        private IBuffer _Buffer; //Buffer used to communicate.
        private const int TIME_OUT_MS = 500; //Time out delay
        /// <summary>
        /// A one-shot timer that SendPacket arms for TIME_OUT_MS; a reply, a cancel, a failed send
        /// or Terminate disarms it.
        /// </summary>
        private Timer _TimeOut;
        /// <summary>
        /// Replaced on each public SendPacket call; whichever outcome comes first sets the result,
        /// and the TrySetResult calls that follow are ignored.
        /// </summary>
        private TaskCompletionSource<PacketError> _Tcs;
        /// <summary>
        /// True from just before a packet is sent until its reply, timeout, cancel or a failed
        /// send. Written under the lock, but also read without it in SendPacket.
        /// </summary>
        private volatile bool _WaitingForMessage;

        /// <summary>
        /// The requested segment; null when the request carries no MemSegment, and then
        /// CreateDataSegment yields null too.
        /// </summary>
        DataSegment _SentDataSegment;
        /// <summary>
        /// For ReadMem, the reply segment must also match the address and length of
        /// _SentDataSegment.
        /// </summary>
        Entry_Point.RequestTypeEnum _SentCommand;
        /// <summary>
        /// The last packet sent; VerifyMsg compares the reply with it byte by byte.
        /// </summary>
        private byte[] _SentPacket;
        /// <summary>
        /// Cleared by each public SendPacket call and set only when a reply passes ProcessBuffer.
        /// </summary>
        private DataSegment _RecievedDataSegment;
        
       
        #region Init
        /// <summary>
        /// The timer is created disarmed (Timeout.Infinite), so it cannot fire until SendPacket
        /// arms it.
        /// </summary>
        private void PrivateInit(IBuffer buffer)
        {
            _Buffer = buffer;
            _Buffer.SetNotifyAction(RxServiceEvent);
            _TimeOut = new Timer(TimeOutEvent, null, Timeout.Infinite, Timeout.Infinite);
        }
        #endregion

        #region Low level functions
        /// <summary>
        /// Called under the lock after a reply, a timeout or a cancel. Clearing the flag makes
        /// later bytes and late timer callbacks be ignored, and bytes left over are discarded.
        /// </summary>
        private void ReInitAfterPacket()
        {
            _TimeOut.Change(Timeout.Infinite, Timeout.Infinite);
            _WaitingForMessage = false;
            _Buffer.ClearBuffer();
        }

        private void RxServiceEvent()
        {
            lock (_CriticalSection)
            {
                // With no request outstanding, the bytes are not read; the next SendPacket clears
                // them.
                if (!_WaitingForMessage)
                {
                    return;
                }

                bool Error = false;

                // A partial reply is treated as an error. The else branch below clears the buffer,
                // so those bytes are lost, and the request keeps waiting for a later full reply or
                // the timeout.
                if (_Buffer.GetNumOfBytesInRxBuffer() < READ_PACKET_SIZE)
                {
                    Error = true;
                }

                byte[] BytesRecieved = new byte[READ_PACKET_SIZE];

                if (!Error)
                {
                    for (int i = 0; i < READ_PACKET_SIZE; i++)
                    {
                        byte dataRec;
                        // Running out of bytes partway through also counts as an error.
                        if (_Buffer.GetByte(out dataRec))
                        {
                            BytesRecieved[i] = dataRec;
                        }
                        else
                        {
                            Error = true;
                            break;
                        }
                    }
                }

                // The address is rebuilt big-endian, so bytes 0x01 and 0x2C give 300.
                RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "EvlaLinHidCom>RxServiceEvent: command={0}, address={1}, length={2}.", 
                    BytesRecieved[5], BytesRecieved[3] * 256 + BytesRecieved[4], BytesRecieved[6]);

                if (!Error)
                {
                    //We now have 63 bytes and can proceed to process the bytes.
                    //At this point the buffer is locked, this was done to improve response speed.
                    Error = ProcessBuffer(BytesRecieved);
                }
                // State is reset before the task completes, so code that resumes from the task
                // sees no request in progress and can send the next one.
                if (!Error)
                {
                    ReInitAfterPacket();
                    _Tcs.TrySetResult(PacketError.NoError);

                    RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "EvlaLinHidCom>RxServiceEvent: Success.");
                }
                else
                {
                    // The timer stays armed, so a bad reply leaves the request pending until a
                    // good reply or the timeout.
                    _Buffer.ClearBuffer(); //Clear buffer and wait till next interrupt.
                }
            }
        }

        /// <summary>
        /// Returns true on error. An accepted reply is stored in _RecievedDataSegment.
        /// </summary>
        private bool ProcessBuffer(byte[] BytesRecieved)
        {

            //Verify that the length, address, and command are correct.
            //If there is a tranmission error there is a chance we might go out of indexes.
            if (!VerifyMsg(BytesRecieved))
            {
                return true;
            }

            //At this point we know that the command was correct as well as data lengths.
            //Next we setup a DataSegment in ordere to compare what was sent and what was recieved.
            //We don't have a DataSegment for write commands or commands that do not use the EEPROM.
            DataSegment DsRecieved = CreateDataSegment(BytesRecieved);

            // CreateDataSegment returns null when nothing was requested, and DataSegmentValid
            // accepts that case, so only a mismatched address or length fails here.
            if (_SentCommand == Entry_Point.RequestTypeEnum.ReadMem && !DataSegmentValid(DsRecieved))
            {
                //This indicates a comms error. Even though the checksum might be correct the Data bytes are not validated by the chksum
                //So we confirm that the DataSegment recieved is the same as the DataSegment sent.
                return true;
            }

            _RecievedDataSegment = DsRecieved;
            return false;
        }

        /// <summary>
        /// Returns true when the reply matches the sent packet. The command echo is checked first,
        /// then checks that depend on the command.
        /// </summary>
        private bool VerifyMsg(byte[] BytesRecieved)
        {
            //Command is a trusted byte.
            if (BytesRecieved[5] != _SentPacket[5])
            {
                return false;
            }

            //Compare command message length to the stored message length
            switch (BytesRecieved[5]) //[5] is the index where the command byte is located.
            {
                // Reads must echo the address (bytes 3 and 4) and the length (byte 6).
                case READ_EEPROM:
                case READ_BACKUP_DOMAIN:
                    return VerifyAddrLen(BytesRecieved);
                // Writes must also echo every data byte that was written.
                case WRITE_EEPROM:
                case WRITE_BACKUP_DOMAIN:
                    if (!VerifyAddrLen(BytesRecieved))
                    {
                        return false;
                    }
                    return VerfifyData(BytesRecieved);
                // Every test packet ends with its sub-command, so only the echo of the sub-command
                // is compared.
                case TEST_COMMAND:
                    return BytesRecieved[_SentPacket.Length - 1] == _SentPacket[_SentPacket.Length - 1];
                // Key-value replies are accepted on the command echo alone.
                case READ_KEY_VALUE:
                    return true;
                case WRITE_KEY_VALUE:
                    return true;
                default:
                    return false; //This shouldn't happen.
            }
        }

        private bool VerifyAddrLen(byte[] BytesRecieved)
        {
            if (BytesRecieved[3] != _SentPacket[3])
            {
                return false;
            }
            if (BytesRecieved[4] != _SentPacket[4])
            {
                return false;
            }
            if (BytesRecieved[6] != _SentPacket[6])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stays inside the 31-byte sent packet because VerifyAddrLen has already matched this
        /// length to the sent length, which is at most 24 for writes.
        /// </summary>
        private bool VerfifyData(byte[] BytesRecieved)
        {
            for (int i = 0; i < BytesRecieved[6]; i++)
            {
                if (BytesRecieved[7 + i] != _SentPacket[7 + i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// With length 4 at address bytes 0x00 and 0x10, this gives a segment at 16 holding reply
        /// bytes 7 to 10.
        /// </summary>
        private DataSegment CreateDataSegment(byte[] packet)
        {
            DataSegment Ds = null;

            if (_SentDataSegment != null)
            {
                int length = packet[6];

                if (length == 0) //Its possible to make a request with address + len = 0. (User wants to see what was written in the buffer)
                {
                    return new DataSegment();
                }

                byte[] dataBytes = GetDataBytes(ref packet);
                Ds = new DataSegment(packet[3] * 256 + packet[4], length, dataBytes);
            }

            return Ds;
        }

        /// <summary>
        /// Compares only the start address and the length; the data bytes themselves are not
        /// checked.
        /// </summary>
        private bool DataSegmentValid(DataSegment Ds)
        {
            if (_SentDataSegment == null)
            {
                if (Ds == null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            if (_SentDataSegment.StartAddress != Ds.StartAddress)
            {
                return false;
            }
            if (_SentDataSegment.Length != Ds.Length)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Copies packet[6] bytes starting at index 7.
        /// </summary>
        private byte[] GetDataBytes(ref byte[] packet)
        {
            byte[] dataBytes = new byte[packet[6]];
            for (byte i = 0; i < dataBytes.Length; i++)
            {
                dataBytes[i] = packet[i + 7];
            }
            return dataBytes;
        }

        /// <summary>
        /// Runs on a timer thread. The lock and the flag check keep it from completing a request
        /// that a reply or a cancel has already finished.
        /// </summary>
        private void TimeOutEvent(object state)
        {
            RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "EvlaLinHidCom>TimeOutEvent: command={0}, address={1}, length={2}.",
                   _SentPacket[5], _SentPacket[3] * 256 + _SentPacket[4], _SentPacket[6]);
            lock (_CriticalSection)
            {
                if (!_WaitingForMessage)   //Check to see if a packet is actually being processed. It is possible for the timer to go of if we CKanceled a packet manually.
                {
                    RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "EvlaLinHidCom>TimeOutEvent: no packet is currently being processed.");
                    return;
                }
                ReInitAfterPacket(); //If no errors cance timer. No errors so far we can reinit and wait till next packet.
                // Because _WaitingForMessage is now false, a reply that arrives later is ignored.
                _Tcs.TrySetResult(PacketError.TimeOut);
            }
        }

        #endregion
        #region IProtocol Functions

        /// <summary>
        /// Chooses the command byte from the memory type and section. Mem sections 0 and 1 map to
        /// EEPROM and backup domain; Keyval sections 0 and 1 both map to the key-value commands.
        /// Any other combination leaves 0 and is rejected.
        /// </summary>
        private PacketError SendReadWritePacket(Entry_Point.RequestTypeEnum Command, MemSegment MsToSend)
        {
            if (Command != Entry_Point.RequestTypeEnum.ReadMem && Command != Entry_Point.RequestTypeEnum.WriteMem)
            {
                return PacketError.InvalidInput;
            }
            else if (MsToSend == null)
            {
                return PacketError.InvalidInput;
            }

            byte chosenCommand = 0;

            if (MsToSend.Type == EMemType.Mem)
            {
                if (MsToSend.Section == 0)
                {
                    if (Command == Entry_Point.RequestTypeEnum.ReadMem)
                    {
                        chosenCommand = READ_EEPROM;
                    }
                    else if (Command == Entry_Point.RequestTypeEnum.WriteMem)
                    {
                        chosenCommand = WRITE_EEPROM;
                    }
                }
                else if (MsToSend.Section == 1)
                {
                    if (Command == Entry_Point.RequestTypeEnum.ReadMem)
                    {
                        chosenCommand = READ_BACKUP_DOMAIN;
                    }
                    else if (Command == Entry_Point.RequestTypeEnum.WriteMem)
                    {
                        chosenCommand = WRITE_BACKUP_DOMAIN;
                    }
                }
            }
            else if (MsToSend.Type == EMemType.Keyval)
            {
                if (MsToSend.Section == 0 || MsToSend.Section == 1)
                {
                    if (Command == Entry_Point.RequestTypeEnum.ReadMem)
                    {
                        chosenCommand = READ_KEY_VALUE;
                    }
                    else if (Command == Entry_Point.RequestTypeEnum.WriteMem)
                    {
                        chosenCommand = WRITE_KEY_VALUE;
                    }
                }
            }

            if (chosenCommand == 0) //This means that we didnt correctly choose a command byte.
            {
                return PacketError.InvalidInput;
            }

            // A write of 25 bytes exceeds 31 − 7 = 24 and is rejected before anything is sent.
            if (Command == Entry_Point.RequestTypeEnum.WriteMem && MsToSend.Data.Length > WRITE_PACKET_SIZE - 7)
            {
                return PacketError.InvalidInput;
            }

            // Writes are limited above to the 24 data bytes that fit in the 31-byte packet; the
            // length is sent as one byte.
            byte len = (byte)MsToSend.Data.Length;
            long address = MsToSend.Data.StartAddress;
            byte[] data;
            if (Command == Entry_Point.RequestTypeEnum.ReadMem)
            {
                // Reads send no data bytes, but the length byte still carries the number of bytes
                // requested.
                data = null;
            }
            else
            {
                data = MsToSend.Data.Bytes;
            }

            return SendPacket(chosenCommand, address, len, data);
        }

        /// <summary>
        /// Builds the packet, clears the buffer, then arms the flag and the timer before writing,
        /// so a reply raised during _Buffer.SendPacket finds the request pending. Send errors are
        /// mapped to PacketError, and the caller completes the task.
        /// </summary>
        private PacketError SendPacket(byte command, long address, byte length, byte[] data)
        {
            if (command != TEST_COMMAND)
            {
                _SentPacket = CreateNormalPacket(command, address, length, data);
            }
            else
            {
                _SentPacket = CreateTestPacket(command, data);
            }
            _Buffer.ClearBuffer(); //ensure the buffer is clear. WE ONLY ACCEPT ONE COMMAND AT A TIME AND DEMAND A RESPONSE
            lock (_CriticalSection)
            {
                _WaitingForMessage = true;
                _TimeOut.Change(TIME_OUT_MS, Timeout.Infinite);
            }
            BufPacketSendErr err = _Buffer.SendPacket(_SentPacket);

            RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "EvlaLinHidCom>SendPacket: command={0}, address={1}, length={2}.",
                   _SentPacket[5], _SentPacket[3] * 256 + _SentPacket[4], _SentPacket[6]);
            if (err != BufPacketSendErr.NoError)
            {
                lock (_CriticalSection)
                {
                    // A failed send disarms the request so that the timer cannot later report
                    // TimeOut.
                    _TimeOut.Change(Timeout.Infinite, Timeout.Infinite);
                    _WaitingForMessage = false;
                }
                RcDLog.Logger.LogEvent(LogEventType.Error, 0, "EvlaLinHidCom>SendPacket error: " + err.ToString());
            }

            // Any send error not matched below becomes MiscError.
            if (err == BufPacketSendErr.NoError)
            {
                return PacketError.NoError;
            }
            else if (err == BufPacketSendErr.OpCanceled)
            {
                return PacketError.OpCanceled;
            }
            else if (err == BufPacketSendErr.IoError)
            {
                return PacketError.IoError;
            }
            else
            {
                return PacketError.MiscError;
            }
        }

        /// <summary>
        /// Address 300 with length 2 gives 00 00 00 01 2C cmd 02 d0 d1, and every remaining byte
        /// stays zero.
        /// </summary>
        private byte[] CreateNormalPacket(byte command, long address, byte length, byte[] data)
        {
            byte[] packet = new byte[WRITE_PACKET_SIZE];
            packet[0] = 0x00;
            packet[1] = 0x00;
            packet[2] = 0x00;

            // Convert.ToByte throws OverflowException when the value is outside 0..255, so
            // addresses must lie in 0..65535.
            packet[3] = System.Convert.ToByte(address / 256);
            packet[4] = System.Convert.ToByte(address % 256);

            packet[5] = command;
            packet[6] = length;

            // When data is given, it must hold at least length bytes.
            if (data != null)
            {
                if (data.Length != 0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        packet[7 + i] = data[i];
                    }
                }
            }
            return packet;

        }
        /// <summary>
        /// Everything is zero except the command at index 5 and the data written backwards from the
        /// last index. For {TS_TIME, a, b, c}, index 30 gets TS_TIME, 29 gets a, 28 gets b and 27
        /// gets c. Unknown sub-commands leave the last byte zero.
        /// </summary>
        private byte[] CreateTestPacket(byte command, byte[] data)
        {
            byte[] packet = new byte[WRITE_PACKET_SIZE];
            packet[5] = command;

            switch (data[0])
            {
                case TS_RESET_DEVICE:
                    packet[packet.Length - 1] = TS_RESET_DEVICE;
                    break;
                case TS_DFU:
                    packet[packet.Length - 1] = TS_DFU;
                    break;
                case TS_TIME:
                case TS_DATE:
                    for (int i = 0; i < 4; i++)
                    {
                        packet[packet.Length - 1 - i] = data[i];
                    }
                    break;
            }
            return packet;
        }
        public void Init(IBuffer Buffer)
        {
            PrivateInit(Buffer);
        }

        /// <summary>
        /// Completes any pending task with Terminated. The timer is disposed and set to null, so
        /// this object is not used for sending afterwards.
        /// </summary>
        public void Terminate()
        {
            lock (_CriticalSection)
            {
                _WaitingForMessage = false;
                _TimeOut.Change(Timeout.Infinite, Timeout.Infinite);
                _TimeOut.Dispose();
                _TimeOut = null;
                if (_Tcs != null)
                {
                    _Tcs.TrySetResult(PacketError.Terminated);
                }
            }
        }

        /// <summary>
        /// Has an effect only while a request is pending. The buffer is cleared and the task ends
        /// as Canceled.
        /// </summary>
        public void CancelPacket()
        {
            lock (_CriticalSection)
            {
                if (!_WaitingForMessage)   //Make sure we are actually recieving a packet.
                {
                    RcDLog.Logger.LogEvent(LogEventType.Emergency, 0, "EvlaLinHidCom>CancelPacket. No packet in progress");
                    return;
                }

                ReInitAfterPacket();
                RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "EvlaLinHidCom>CancelPacket.");
                _Tcs.TrySetResult(PacketError.Canceled);
            }
        }

        /// <summary>
        /// Null while a request is pending, and after replies to requests that carried no segment.
        /// </summary>
        public DataSegment GetData()
        {
            return _RecievedDataSegment;
        }

        /// <summary>
        /// Sends read/write command.
        /// </summary>
        /// <param name="Command"></param>
        /// <param name="MsToSend"></param>
        /// <returns></returns>
        public Task<PacketError> SendPacket(Entry_Point.RequestTypeEnum Command, MemSegment MsToSend)
        {
            // Returns null, not a task, while a request is outstanding, so callers must check for
            // it. This test is made without the lock.
            if (_WaitingForMessage)
            {
                RcDLog.Logger.LogEvent(LogEventType.Verbose, 0, "EvlaLinHidCom>SendPacket: waiting for msg.");
                return null;
            }

            // The request fields are set before sending, so ProcessBuffer compares the reply with
            // this request.
            _Tcs = new TaskCompletionSource<PacketError>();
            _RecievedDataSegment = null;
            _SentCommand = Command;
            _SentDataSegment = (MsToSend == null) ? null : MsToSend.Data;

            byte command;
            byte length;
            long address;
            byte[] data;

            //Buffers for Time Setting. 
            byte[] timeToSend;


               PacketError result=PacketError.NoError ;

            if (Command == Entry_Point.RequestTypeEnum.ReadMem)
            {
                result=SendReadWritePacket(Command, MsToSend);
            }
            else if (Command == Entry_Point.RequestTypeEnum.WriteMem)
            {
                result = SendReadWritePacket(Command, MsToSend);
            }

            else if (Command == Entry_Point.RequestTypeEnum.ResetDevice)
            {
                // Reset and DFU are test packets that carry only their sub-command.
                command = TEST_COMMAND;
                length = 0x00;
                address = 0;
                data = new byte[] { TS_RESET_DEVICE };
                result = SendPacket(command, address, length, data);
            }
            else if (Command == Entry_Point.RequestTypeEnum.EnterDfu)
            {
                command = TEST_COMMAND;
                length = 0x00;
                address = 0;
                data = new byte[] { TS_DFU };
                result = SendPacket(command, address, length, data);
            }

            else if (Command == Entry_Point.RequestTypeEnum.ChangeTime)
            {
                command = TEST_COMMAND;
                length = 0x00;
                address = 0;
                
                // A time or date needs exactly three bytes. Otherwise the task fails at once with
                // MiscError and nothing is sent or armed.
                if (MsToSend == null || MsToSend.Data.Bytes == null || MsToSend.Data.Length != 3)
                {
                    _Tcs.TrySetResult(PacketError.MiscError);
                    return _Tcs.Task;
                }

                timeToSend = MsToSend.Data.Bytes;
                // After the reversal in CreateTestPacket, the time bytes end up at indexes 29, 28
                // and 27 as t0, t1, t2.
                data = new byte[] { TS_TIME, timeToSend[0], timeToSend[1], timeToSend[2] };
                result = SendPacket(command, address, length, data);
            }
            else if (Command == Entry_Point.RequestTypeEnum.ChangeDate)
            {
                command = TEST_COMMAND;
                length = 0x00;
                address = 0;

                if (MsToSend == null || MsToSend.Data.Bytes == null || MsToSend.Data.Length != 3)
                {
                    _Tcs.TrySetResult(PacketError.MiscError);
                    return _Tcs.Task;
                }

                timeToSend = MsToSend.Data.Bytes;
                // The date bytes are passed reversed here, so d0, d1 and d2 land in index order
                // 27, 28, 29.
                data = new byte[] { TS_DATE, timeToSend[2], timeToSend[1], timeToSend[0] };
                result=SendPacket(command, address, length, data);
            }
            else
            {
                // Any other request type fails at once with MiscError.
                _Tcs.TrySetResult(PacketError.MiscError);
                return _Tcs.Task;
            }

            // State is recorded before the send, so a reply that arrives quickly is accepted.
            if (result!=PacketError.NoError)
            {
                // This includes InvalidInput from SendReadWritePacket, which returns before
                // anything is armed.
                RcDLog.Logger.LogEvent(LogEventType.Warning, 0, "EvlaLinHidCom>SendPacket: Error sending.");
                _Tcs.TrySetResult(result);
            }

            return _Tcs.Task;
        }
        #endregion
    }
}
