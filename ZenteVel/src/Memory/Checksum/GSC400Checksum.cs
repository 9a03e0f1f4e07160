using System;
using System.Collections.Generic;

namespace ZenteVel.Memory.Checksum
{
    /// <summary>
    /// Implements the GSC 4.00 Checksum method
    /// checksum = (( sum of app fw ) % 256 ^ 255 ) + 1;
    ///
    /// Where sum of app fw is :
    /// - obtained by summing the data in app fw between the chk location
    ///  and the end of the data.
    /// </summary>
    public class GSC400Checksum : IMemChecksum
    {
        private List<sMem> _ChecksumLocation;
        private List<sMem> _DataLocation;

        /// <summary>
        /// The lists passed in are kept as the checksum and data locations.
        /// </summary>
        public GSC400Checksum(List<sMem> ChecksumLoc, List<sMem> DataLoc)
        {
            _ChecksumLocation = ChecksumLoc;
            _DataLocation = DataLoc;
        }

        /// <inheritdoc cref="IMemChecksum.HasChecksum"/>
        public bool HasChecksum
        {
            get { return true; }
        }

        /// <inheritdoc cref="IMemChecksum.CalculateChecksum"/>
        public long CalculateChecksum(byte[] Data)
        {
            if (Data == null) throw new ArgumentNullException("Data");
            int sum = 0;
            foreach (byte b in Data)
            {
                sum += b;
            }

            // Result is the two's complement of the low byte of the sum, in the range 1 to 256.
            // Example: a sum of 0x1F3 gives (0xF3 ^ 0xFF) + 1 = 0x0D. A sum that is a multiple of
            // 256 gives 256.
            return ((sum % 256) ^ 255) + 1;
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
