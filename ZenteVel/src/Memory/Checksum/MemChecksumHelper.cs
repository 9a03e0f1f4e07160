using System;
using System.Collections.Generic;
using ZenteVel.Utility;

namespace ZenteVel.Memory.Checksum
{
    /// <summary>
    /// Helpers that compute a checksum and check it against a value, or write it into setting
    /// memory.
    /// </summary>
    public static class MemChecksumHelper
    {
        /// <summary>
        /// Validates a set of data against a checksum using the Tg checksum computation type
        /// </summary>
        /// <param name="DataToValidate">List of data that will be validated;</param>
        /// <param name="ChksumToCheckAgainst">Checksum computed previously</param>
        /// <param name="WordLength">Number of bytes to read at once to compute the checksum</param>
        /// <param name="Diff">Offset for the sum.</param>
        /// <returns>Returns true if the checksum is OK for the data.  False</returns>
        public static bool IsTgCheckSumOk(byte[] DataToValidate, long ChksumToCheckAgainst, int WordLength, int Diff)
        {
            if (DataToValidate == null) throw new ArgumentNullException("DataToValidate");
            // Locations are null because only CalculateChecksum is used here.
            var checksum = new TgChecksum(WordLength,Diff, null, null);
            return checksum.CalculateChecksum(DataToValidate) == ChksumToCheckAgainst;
        }

        /// <summary>
        /// Updates the setting memory with the checksum for that memory
        /// </summary>
        /// <param name="ChecksumInfo">Checksum computation information</param>
        /// <param name="SettingsMem">Complete Setting mem to update</param>
        /// <param name="SettingMemLoc">Memory locations to get the data from to calculate the checksum</param>
        public static void GetChecksumMemData(IMemChecksum ChecksumInfo, Mem SettingsMem, List<sMem> SettingMemLoc)
        {
            if (ChecksumInfo == null) throw new ArgumentNullException("ChecksumInfo");
            if (SettingsMem == null) throw new ArgumentNullException("SettingsMem");
            if (SettingMemLoc == null) throw new ArgumentNullException("SettingMemLoc");

            // This check must come first, because NoChecksum throws from both CalculateChecksum
            // and GetChecksumLocation. Memory without a checksum is left unchanged.
            if (!ChecksumInfo.HasChecksum)
                return;


            // The checksum is computed over SettingMemLoc. It is written to the checksum's own
            // location, not to SettingMemLoc.
            if (!SettingsMem.GetByteArrayForRead(SettingMemLoc, out var data))
            {
                throw new InvalidOperationException("Could not get the data to calculate the checksum on.");
            }

            byte[] checksum = General.ConvertToByteArray(ChecksumInfo.CalculateChecksum(data));

            // The checksum bytes from General.ConvertToByteArray are queued to be written.
            SettingsMem.UpdateMemToWrite(new Tuple<byte[], byte[]>(checksum, null), ChecksumInfo.GetChecksumLocation());
        }
    }
}
