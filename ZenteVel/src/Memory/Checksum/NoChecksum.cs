/*
 * Checksum strategy meaning no checksum: HasChecksum is false and every other member throws
 * NotImplementedException. Callers must test HasChecksum first, as
 * MemChecksumHelper.GetChecksumMemData does before using the other members.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.Memory.Checksum
{
    public class NoChecksum : IMemChecksum
    {
        // Public Properties
        ///////////////////////////////////////////////////////////////////////

        /// <inheritdoc cref="IMemChecksum.HasChecksum"/>
        public bool HasChecksum
        {
            // False makes GetChecksumMemData return before it requests any data or locations.
            get { return false; }
        }

        // Public Methods
        ///////////////////////////////////////////////////////////////////////

        /// <inheritdoc cref="IMemChecksum.CalculateChecksum"/>
        public long CalculateChecksum(byte[] Data)
        {
            // Throwing exposes any caller that skipped the HasChecksum check.
            throw new NotImplementedException("Should not be called.  Does not support checksum.");
        }

        /// <inheritdoc cref="IMemChecksum.GetChecksumLocation"/>
        public List<sMem> GetChecksumLocation()
        {
            throw new NotImplementedException("Should not be called.  Does not support checksum.");
        }

        /// <inheritdoc cref="IMemChecksum.GetDataLocation"/>
        public List<sMem> GetDataLocation()
        {
            throw new NotImplementedException("Should not be called.  Does not support checksum.");
        }
    }
}
