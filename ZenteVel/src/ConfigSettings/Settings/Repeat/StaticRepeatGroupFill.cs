namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Fill the repeat group array with 1 byte
    /// </summary>
    public class StaticRepeatGroupFill : IRepeatGrpFill
    {
        /// <summary>
        /// Byte to write to device
        /// </summary>
        readonly byte _FillByte = (byte)0xff;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Fill">Byte to write to device</param>
        public StaticRepeatGroupFill(byte Fill)
        {
            // The field initializer is always replaced, because this is the only constructor.
            _FillByte = Fill;
        }

        /// <summary>
        /// Write static fill pattern
        /// </summary>
        /// <param name="ArrayToFill">Array to have pattern written to it</param>
        public void Fill(byte[] ArrayToFill)
        {
            if (ArrayToFill != null)
            {
                for (int i = 0; i < ArrayToFill.Length; i++)
                    ArrayToFill[i] = _FillByte;
            }
        }

        /// <summary>
        /// Check the data if it has been filled with my pattern
        /// </summary>
        /// <param name="Position">Item in the array to be check</param>
        /// <param name="Data">Array or string containing data to be checked</param>
        /// <returns>
        /// "true" if the Data matches internal pattern.
        /// "false" if the Data does not match pattern.
        /// </returns>
        public bool Check(int Position, byte[] Data)
        {
            bool IsFilled = true;

            // Null or empty data counts as filled.
            if (Data != null)
            {
                for (int i = 0; i < Data.Length; i++)
                {
                    if (Data[i] != _FillByte)
                    {
                        IsFilled = false;
                        break;
                    }
                }
            }

            return IsFilled;
        }
    }
}
