/*
 * Checks the static list helpers of DataSegment: splitting and merging for writes, compacting read
 * ranges, address containment and ordering, masked updates, and dropping bytes the device already
 * holds. Seq builds consecutive byte values, wrapping through the byte cast.
 */
using System.Collections.Generic;
using System.Linq;
using ZalnoRix.Main;
using Xunit;

namespace EvlaLinConfigurator.Tests.ZalnoRix
{
    public class DataSegmentTests
    {
        private static byte[] Seq(int Start, int Count)
        {
            return Enumerable.Range(Start, Count).Select(i => (byte)i).ToArray();
        }

        [Fact]
        public void CleanupForWriteSplitsAndMergesIntoSortedPacketsOfAtMost24()
        {
            var list = new List<DataSegment>
            {
                new DataSegment(60, 4, Seq(160, 4)),
                new DataSegment(10, 50, Seq(0, 50)),
            };

            // The two segments are contiguous (10..59, then 60..63), so they merge into 54 bytes
            // from 10 and split into 24, 24 and 6, starting at 10, 34 and 58.
            DataSegment.Cleanup(ref list, DataAction.Write);

            Assert.Equal(new long[] { 10, 34, 58 }, list.Select(d => d.StartAddress));
            Assert.Equal(new[] { 24, 24, 6 }, list.Select(d => d.Length));
            // Addresses 58 and 59 hold the Seq values 48 and 49, followed by the four bytes of the
            // segment at 60.
            Assert.Equal(new byte[] { 48, 49, 160, 161, 162, 163 }, list[2].Bytes.Take(6));
            Assert.Equal(Seq(0, 50).Concat(Seq(160, 4)), DataSegment.GetBytes(list, 10, 54));
        }

        [Fact]
        public void CompactCoversGapsButNeverGrowsPastTheReadLength()
        {
            var list = new List<DataSegment>
            {
                new DataSegment(0, 10, null),
                new DataSegment(20, 5, null),
                new DataSegment(50, 10, null),
            };

            DataSegment.Compact(ref list);

            // 0..9 and 20..24 merge into 0..24, covering the gap 10..19; the gap 25..49 is not
            // covered, and 50..59 stays separate.
            Assert.Equal(new long[] { 0, 50 }, list.Select(d => d.StartAddress));
            Assert.Equal(new[] { 25, 10 }, list.Select(d => d.Length));
        }

        [Fact]
        public void CompactKeepsASegmentThatHoldsTheNextOneAndLeavesAnEmptyListEmpty()
        {
            var list = new List<DataSegment> { new DataSegment(0, 20, null), new DataSegment(5, 5, null) };
            DataSegment.Compact(ref list);
            // 5..9 lies inside 0..19, so only the outer segment remains.
            Assert.Equal(new long[] { 0 }, list.Select(d => d.StartAddress));
            Assert.Equal(new[] { 20 }, list.Select(d => d.Length));

            var empty = new List<DataSegment>();
            DataSegment.Compact(ref empty);
            Assert.Empty(empty);
        }

        [Fact]
        public void ContainsCompareAndEqualityUseTheInclusiveRange()
        {
            var ds = new DataSegment(100, 24, Seq(0, 24));

            Assert.True(ds.ContainsAddress(100));
            Assert.True(ds.ContainsAddress(123));
            // Length 24 from 100 covers 100 through 123 inclusive.
            Assert.False(ds.ContainsAddress(124));
            Assert.False(ds.ContainsAddress(99));
            Assert.True(ds.IsEqual(new DataSegment(100, 24, Seq(0, 24))));
            Assert.False(ds.IsEqual(new DataSegment(100, 24, Seq(1, 24))));
            // A segment without data is not equal to one with the same range and data.
            Assert.False(ds.IsEqual(new DataSegment(100, 24, null)));

            var list = new List<DataSegment> { ds, new DataSegment(5, 1, null), new DataSegment(50, 1, null) };
            list.Sort();
            Assert.Equal(new long[] { 5, 50, 100 }, list.Select(d => d.StartAddress));
            Assert.Same(ds, DataSegment.GetFirstDsThatContainsDs(new DataSegment(110, 14, null), list));
            // Length 15 from 110 ends at 124, one past the segment at 100, so no segment contains
            // it.
            Assert.Null(DataSegment.GetFirstDsThatContainsDs(new DataSegment(110, 15, null), list));
        }

        [Fact]
        public void UpdateDataTakesOnlyMaskedBitsAndRefusesOutsideRanges()
        {
            var ds = new DataSegment(0, 4, new byte[] { 0xF0, 0xF0, 0xF0, 0xF0 });

            Assert.True(ds.UpdateData(new DataSegment(1, 1, new byte[] { 0x0F }), new byte[] { 0x3C }));
            // Mask 0x3C at address 1: (0xF0 & ~0x3C) | (0x0F & 0x3C) = 0xC0 | 0x0C = 0xCC.
            Assert.Equal(new byte[] { 0xF0, 0xCC, 0xF0, 0xF0 }, ds.Bytes);
            Assert.False(ds.UpdateData(new DataSegment(3, 2, new byte[] { 0, 0 }), new byte[] { 0xFF, 0xFF }));
            // The range 3..4 runs past the end at 3, so the call fails and byte 3 stays 0xF0; no
            // part is written.
            Assert.Equal(0xF0, ds.Bytes[3]);
        }

        [Fact]
        public void RemoveDuplicatesKeepsOnlyTheRunsThatDifferFromTheDevice()
        {
            var device = new List<DataSegment> { new DataSegment(0, 10, Seq(0, 10)) };
            var toWrite = Seq(0, 10);
            toWrite[3] = 0xAA;
            toWrite[4] = 0xAB;
            toWrite[8] = 0xAC;
            var list = new List<DataSegment>
            {
                new DataSegment(0, 10, toWrite),
                new DataSegment(0, 10, Seq(0, 10)),
                new DataSegment(0, 2, new byte[] { 9, 9 }) { PerformWriteOptimization = false },
            };

            DataSegment.RemoveDuplicates(ref list, device);

            // The first segment leaves the runs 3..4 and 8. The second equals the device and is
            // dropped. The third is kept whole because optimisation is off. The kept order follows
            // the input, not the address.
            Assert.Equal(new long[] { 3, 8, 0 }, list.Select(d => d.StartAddress));
            Assert.Equal(new[] { 2, 1, 2 }, list.Select(d => d.Length));
            Assert.Equal(new byte[] { 0xAA, 0xAB }, list[0].Bytes);
        }

        [Fact]
        public void RemoveDuplicatesWritesWhatTheDeviceDoesNotHold()
        {
            var device = new List<DataSegment> { new DataSegment(0, 4, Seq(0, 4)) };
            var list = new List<DataSegment> { new DataSegment(2, 4, Seq(2, 4)) };

            DataSegment.RemoveDuplicates(ref list, device);

            Assert.Single(list);
            // Addresses 2 and 3 match the device; 4 and 5 lie past what it holds, so only they are
            // written.
            Assert.Equal(4, list[0].StartAddress);
            Assert.Equal(new byte[] { 4, 5 }, list[0].Bytes);
        }
    }
}
