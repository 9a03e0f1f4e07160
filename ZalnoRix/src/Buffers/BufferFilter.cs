/*
 * Splits one IBuffer's incoming data between two filtered IBuffer views. The constructor registers
 * IncommingData as the source's notify action. When that action fires, every byte then queued is
 * drained into one chunk and offered to both connectors. Each connector keeps the whole chunk only
 * if its byte at the chosen offset is in its allowed list. Sends from either connector go straight
 * to the source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ZalnoRix.Buffers
{
    public class BufferFilter
    {
        private readonly IBuffer _Source;
        private BufferFilterConnector _Sink1;
        private BufferFilterConnector _Sink2;

        public BufferFilter(IBuffer Source)
        {
            _Source = Source;
            _Source.SetNotifyAction(IncommingData);
        }

        /// <summary>
        /// Replaces any earlier primary connector; incoming data is delivered to whichever
        /// connector is stored when the source next notifies.
        /// </summary>
        public IBuffer GetPrimary(byte Offset, List<byte> AllowedValues)
        {
            _Sink1 = new BufferFilterConnector(Offset, AllowedValues, SendPacket);
            return _Sink1;
        }

        public IBuffer GetSecondary(byte Offset, List<byte> AllowedValues)
        {
            _Sink2 = new BufferFilterConnector(Offset, AllowedValues, SendPacket);

            return _Sink2;
        }

        private void IncommingData()
        {
            // The count is read once, so bytes arriving while the loop runs stay in the source.
            byte[] buffer = new byte[_Source.GetNumOfBytesInRxBuffer()];

            for (int i = 0; i < buffer.Length; i++)
            {
                byte b;
                if (_Source.GetByte(out b) == false)
                {
                    break;
                }

                buffer[i] = b;
            }

            // Each connector gets its own copy of the same chunk, so one connector's filter never
            // affects the other.
            _Sink1.Notify(new ReadOnlyCollection<byte>(buffer.ToList()));
            _Sink2.Notify(new ReadOnlyCollection<byte>(buffer.ToList()));
        }

        private BufPacketSendErr SendPacket(byte[] Data)
        {
            return _Source.SendPacket(Data);
        }
    }

    public class BufferFilterConnector : IBuffer
    {
        private readonly System.Collections.Concurrent.ConcurrentQueue<byte> _RecieveQueue = new System.Collections.Concurrent.ConcurrentQueue<byte>();
        private readonly byte _Offset;
        private readonly List<byte> _AllowedValues;
        private Action _MethodToCall;
        private readonly Func<byte[], BufPacketSendErr> _SendPacket;

        public BufferFilterConnector(byte Offset, List<byte> AllowedValues, Func<byte[], BufPacketSendErr> SendPacket)
        {
            _Offset = Offset;
            _AllowedValues = AllowedValues;
            _SendPacket = SendPacket;
        }

        public void Notify(ReadOnlyCollection<byte> Data)
        {
            // Filtering works on each drained chunk as a whole. With Offset 2 and allowed values
            // {0x10}, the chunk [1,2,0x10,5] is queued in full. A two-byte chunk is dropped
            // because it has no index 2.
            if (Data.Count <= _Offset || _AllowedValues.Contains(Data[_Offset]) == false)
            {
                return; // Filtered
            }

            foreach (byte data in Data)
            {
                _RecieveQueue.Enqueue(data);
            }

            // The action set through SetNotifyAction runs only after a chunk has been queued.
            _MethodToCall();
        }

        /// <summary>
        /// Connect.
        /// </summary>
        /// <param name="InitString">Not used.</param>
        public bool Init(string InitString)
        {
            return false;
        }

        public int GetNumOfBytesInRxBuffer()
        {
            return _RecieveQueue.Count;
        }

        public bool GetByte(out byte oneByte)
        {
            return _RecieveQueue.TryDequeue(out oneByte);
        }

        public BufPacketSendErr SendPacket(byte[] packet)
        {
            return _SendPacket(packet);
        }


        public void ClearBuffer()
        {
            // Only the count seen at the start is removed, so bytes that Notify enqueues in the
            // meantime remain.
            Int32 Num = _RecieveQueue.Count;

            for (int i = 0; i < Num; i++)
            {
                _RecieveQueue.TryDequeue(out var _);
            }
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Terminate()
        {
        }

        public void SetNotifyAction(Action Notifier)
        {
            _MethodToCall = Notifier;
        }

        public event EventHandler<IBufferErrorEventArgs> SendError;
    }
}
