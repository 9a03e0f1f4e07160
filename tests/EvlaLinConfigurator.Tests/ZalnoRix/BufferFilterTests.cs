/*
 * Checks BufferFilter, which reads one source and hands each received block to the consumer whose
 * list allows the byte at that consumer's offset, while sends from any consumer go out through the
 * source. FakeSource queues pushed bytes, calls the filter's notifier and records sent packets.
 */
using System;
using System.Collections.Generic;
using ZalnoRix.Buffers;
using Xunit;

namespace EvlaLinConfigurator.Tests.ZalnoRix
{
    public class BufferFilterTests
    {
        /// <summary>A source buffer that hands out the blocks the test pushes and records sends.</summary>
        private class FakeSource : IBuffer
        {
            private readonly Queue<byte> _Rx = new Queue<byte>();
            private Action _Notify;
            public readonly List<byte[]> Sent = new List<byte[]>();

            public void Push(params byte[] Block)
            {
                foreach (var b in Block)
                    _Rx.Enqueue(b);
                // The notifier must be set before Push; each test wraps the source in a
                // BufferFilter before pushing.
                _Notify();
            }

            public bool Init(string InitString) { return true; }
            public void Terminate() { }
            public void SetNotifyAction(Action Notifier) { _Notify = Notifier; }
            public bool GetByte(out byte oneByte)
            {
                oneByte = 0;
                if (_Rx.Count == 0)
                    return false;
                oneByte = _Rx.Dequeue();
                return true;
            }
            public int GetNumOfBytesInRxBuffer() { return _Rx.Count; }
            public BufPacketSendErr SendPacket(byte[] packet) { Sent.Add(packet); return BufPacketSendErr.NoError; }
            public void ClearBuffer() { _Rx.Clear(); }
            /// <summary>
            /// The event is never raised, so handlers are simply dropped.
            /// </summary>
            public event EventHandler<IBufferErrorEventArgs> SendError { add { } remove { } }
        }

        private static byte[] Drain(IBuffer Buffer)
        {
            var bytes = new List<byte>();
            byte b;
            // GetByte returns false once the buffer is empty, which ends the loop.
            while (Buffer.GetByte(out b))
                bytes.Add(b);
            return bytes.ToArray();
        }

        [Fact]
        public void ReportsGoToTheConsumerWhoseOffsetByteIsAllowed()
        {
            var source = new FakeSource();
            var filter = new BufferFilter(source);
            var primary = filter.GetPrimary(2, new List<byte> { 0xA0, 0xE1 });
            var secondary = filter.GetSecondary(2, new List<byte> { 0xC0 });
            int primaryCalls = 0, secondaryCalls = 0;
            primary.SetNotifyAction(() => primaryCalls++);
            secondary.SetNotifyAction(() => secondaryCalls++);

            // Offset 2 holds 0xA0, allowed for the primary only; the next block holds 0xC0,
            // allowed for the secondary only.
            source.Push(1, 2, 0xA0, 4);
            source.Push(5, 6, 0xC0, 8);
            // Neither consumer allows 0x55 at offset 2, and the two-byte block has no byte at
            // offset 2, so neither of these blocks reaches a consumer.
            source.Push(9, 9, 0x55, 9);
            source.Push(7, 7);

            // One notification each: blocks routed elsewhere don't notify a consumer.
            Assert.Equal(1, primaryCalls);
            Assert.Equal(1, secondaryCalls);
            Assert.Equal(new byte[] { 1, 2, 0xA0, 4 }, Drain(primary));
            Assert.Equal(new byte[] { 5, 6, 0xC0, 8 }, Drain(secondary));
        }

        [Fact]
        public void SendsFromEitherConsumerGoOutThroughTheSource()
        {
            var source = new FakeSource();
            var filter = new BufferFilter(source);
            var primary = filter.GetPrimary(0, new List<byte>());
            var secondary = filter.GetSecondary(0, new List<byte>());

            Assert.Equal(BufPacketSendErr.NoError, primary.SendPacket(new byte[] { 1 }));
            secondary.SendPacket(new byte[] { 2 });

            // Packets reach the source in call order, whichever consumer sent them.
            Assert.Equal(new[] { 1, 2 }, source.Sent.ConvertAll(p => (int)p[0]));
        }
    }
}
