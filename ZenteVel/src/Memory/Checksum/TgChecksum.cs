/*
 * Computes the Tg checksum. The data are grouped into words of a configured byte length and
 * summed, and the two's complement of the sum plus a fixed offset is kept within the word width.
 * The class also holds the checksum and data locations, which may be null when only the
 * computation is needed, as in MemChecksumHelper.IsTgCheckSumOk.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Utility;

namespace ZenteVel.Memory.Checksum
{
    /// <summary>
    /// Implements the Tg checksum calculation method
    /// </summary>
    public class TgChecksum : IMemChecksum
    {
        // Private
        private readonly int _ChkWordLength;
        /// <summary>
        /// Added after negation, so a Diff of 1 makes the checksum one above the plain two's
        /// complement.
        /// </summary>
        private readonly int _ChkSumDiff;
        private List<sMem> _ChecksumLocation;
        private List<sMem> _DataLocation;

        //Construction
        ///////////////////////////////////////////////////////////////////////

        public TgChecksum(int WordLength, int Diff, List<sMem> ChecksumLoc, List<sMem> DataLoc)
        {
            // Rejects word lengths below one byte and negative offsets before any state is stored.
            if (WordLength < 1) throw new ArgumentOutOfRangeException("WordLength");
            if (Diff < 0) throw new ArgumentOutOfRangeException("Diff");

            _ChkWordLength = WordLength;
            _ChkSumDiff = Diff;
            _ChecksumLocation = ChecksumLoc;
            _DataLocation = DataLoc;
        }

        // Private Methods
        ///////////////////////////////////////////////////////////////////////

        private long GetChecksum(int[] Array)
        {
            // Builds a mask that is _ChkWordLength bytes wide, for example 0xFF for 1 and 0xFFFF
            // for 2.
            long bitMask = 0xFF;
            for (int i = 0; i < _ChkWordLength - 1; i++)
            {
                bitMask = bitMask << 8;
                bitMask = bitMask + 0xFF;
            }

            var sum = 0;
            for (int i = 0; i < Array.Length; i++)
            {
                sum = sum + Array[i];
            }

            // Example with word length 1, Diff 0 and words 0x10 and 0x20: the sum is 0x30, ~0x30 +
            // 1 gives -0x30, and masking gives 0xD0.
            return (~(sum & bitMask) + 1 + _ChkSumDiff) & bitMask;
        }

        // Public Properties
        ///////////////////////////////////////////////////////////////////////

        /// <inheritdoc cref="IMemChecksum.HasChecksum"/>
        public bool HasChecksum
        {
            get { return true; }
        }

        // Public Methods
        ///////////////////////////////////////////////////////////////////////

        /// <inheritdoc cref="IMemChecksum.CalculateChecksum"/>
        public long CalculateChecksum(byte[] Data)
        {
            // Splitting Data into words is delegated to Numbers.BytesToInts using the configured
            // word length.
            return GetChecksum(Numbers.BytesToInts(Data, _ChkWordLength));
        }

        /// <inheritdoc cref="IMemChecksum.GetChecksumLocation"/>
        public List<sMem> GetChecksumLocation()
        {
            return _ChecksumLocation;
        }

        /// <inheritdoc cref="IMemChecksum.GetDataLocation"/>
        public List<sMem> GetDataLocation()
        {
            return _DataLocation;
        }
    }
}
