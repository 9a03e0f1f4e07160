using System;

namespace ZenteVel.Utility
{
    /// <summary>
    /// Provides some basic yet helpful everyday functions.
    /// </summary>
    public static class General
    {
        /// <summary>
        /// Converts a long to a byte array.
        /// </summary>
        /// <param name="Num">The long value to convert to bytes.</param>
        /// <remarks>The first element in the array represents the lowest order byte.</remarks>
        public static byte[] ConvertToByteArray(long Num)
        {
            if (Num < 0) { throw new ArgumentOutOfRangeException(nameof(Num)); }

            // Uses the smallest width, so 0 gives one byte {0} and 256 gives two bytes {0, 1}, low
            // byte first.
            return ConvertToByteArray(Num, NumOfBytes(Num));
        }

        /// <summary>
        /// Gets the minimum required amount of bytes for the value passed in.
        /// </summary>
        /// <param name="Num">The unsigned long that needs to be chceked.</param>
        public static int NumOfBytes(long Num)
        {
            if (Num < 0) { throw new ArgumentOutOfRangeException(nameof(Num)); }
            int Count = 1;
            // Example: 65535 is shifted right once to 255, so it needs 2 bytes. Negative values
            // are rejected before the loop.
            while (Num > 255)
            {
                Count++;
                Num = Num >> 8;
            }

            return Count;
        }

        /// <summary>
        /// Converts an unsigned long to a byte array.
        /// </summary>
        /// <param name="Num">The long to convert.</param>
        /// <param name="Size">The number of bytes to extract.</param>
        /// <remarks><para>Byte order is reversed. The lowest order word will be index 0.</para>
        /// 
        /// <para>When trying to convert just a byte from an int, you can do so by setting the size to 1.</para>
        /// </remarks>
        private static byte[] ConvertToByteArray(long Num, int Size)
        {
            if (Num < 0) { throw new ArgumentOutOfRangeException(nameof(Num)); }
            if (Size < 1) { throw new ArgumentOutOfRangeException(nameof(Size)); }

            byte[] Output = new byte[Size];

            try
            {
                for (int i = 0; i < Output.Length; i++)
                {
                    // Bytes are written little-endian, so byte i is bits 8i through 8i+7; a Size
                    // larger than 8 gives high bytes of 0.
                    Output[i] = Convert.ToByte(((Num >> (8 * i)) & 255));
                }
            }
            catch (IndexOutOfRangeException)
            {
                return null;
            }
            return Output;
        }
    }
}
