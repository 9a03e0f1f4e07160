using System.Collections.Generic;

namespace ZenteVel.Memory.Checksum
{
    /// <summary>
    /// Describes where the checksum lives in device memory and which memory it covers.
    /// </summary>
    public interface IMemChecksum
    {
        /// <summary>
        /// When this is false, the location lists and CalculateChecksum have nothing to work on.
        /// </summary>
        bool HasChecksum { get; }

        /// <summary>
        /// Calculates the checksum of an array
        /// </summary>
        /// <param name="Data">Array to calculate</param>
        /// <returns>Higher 8 bits represent the checksum value, and the lower 24 bits is the start of the array</returns>
        long CalculateChecksum(byte[] Data);

        List<sMem> GetChecksumLocation();

        /// <summary>
        /// The ranges fed into the checksum; writing into any of them means the checksum has to be
        /// calculated again.
        /// </summary>
        List<sMem> GetDataLocation();
    }
}
