namespace ZenteVel.Memory
{
    /// <summary>
    /// Bit counts that BitStream works with.
    /// </summary>
    public static class Constants
    {
        public const int Bits_in_a_byte = 8;
        public const int Last_Bit_Position_In_a_byte = 7;
        /// <summary>
        /// Shift count that turns a bit count into a byte count (2^3 = 8).
        /// </summary>
        public const int Shift_Three = 3;
    }
}
