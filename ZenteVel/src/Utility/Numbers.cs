using System;
using System.Globalization;

namespace ZenteVel.Utility
{
    /// <summary>
    /// Provides methods for converting ints and doubles.
    /// </summary>
    public static class Numbers
    {
        /// <summary>
        /// Converts an untrusted string array to a double array.
        /// </summary>
        /// <param name="StringData">The data to convert.</param>
        public static double[] ConvertToDbl(string[] StringData)
        {
            if (StringData == null) throw new ArgumentNullException(nameof(StringData));

            double[] Output = new double[StringData.Length];
            for (int i = 0; i < StringData.Length; i++)
            {
                //Invariant for all values to use "." as decimal point regardless of system settings.
                Output[i] = System.Convert.ToDouble(StringData[i], new CultureInfo(string.Empty));
            }
            return Output;
        }

        /// <summary>
        /// Converts an array of bytes (LSB to MSB in the form of an array) into an int.
        /// </summary>
        /// <param name="Data">The data to convert into an int.</param>
        /// <remarks>The first element in the array is the least significant byte.</remarks>
        public static int ConvertByteArrToInt(byte[] Data)
        {
            if (Data == null) throw new ArgumentNullException(nameof(Data));

            int Output = 0; int Count = 1;
            foreach (byte Item in Data)
            {
                // Little-endian, so {0x34, 0x12} gives 0x1234. With more than four bytes Count
                // shifts to 0 and the extra bytes are ignored.
                Output = Output + (Convert.ToInt32(Item) * Count);
                Count = Count << 8;
            }
            return Output;
        }

        /// <summary>
        /// Removes bytes from an array and returns a new array.
        /// </summary>
        /// <param name="Array">The array to remove data from.</param>
        /// <param name="Position">Where to start removal.</param>
        /// <param name="NumOfBytes">Number of elements to remove.</param>
        public static byte[] RemoveBytes(byte[] Array, int Position, int NumOfBytes)
        {
            if (Array == null) throw new ArgumentNullException(nameof(Array));
            // Removing every byte is refused, so the output always has at least one element.
            if (NumOfBytes >= Array.Length) throw new ArgumentOutOfRangeException(nameof(NumOfBytes), "The number of elements to remove must be less than the size of the array.");
            if (Position + NumOfBytes > Array.Length || Position < 0) throw new ArgumentOutOfRangeException(nameof(Position), "The elements to remove are not fully contained in the array.");

            //Cant remove more than 1 element beyond the index length, i.e. Array[40], IndexToRemove==39, CountToRemove ==2 is not supported.
            if (Position + NumOfBytes - 1 > Array.Length - 1) return Array;

            byte[] Output = new byte[Array.Length - NumOfBytes];
            int OutputPlace = 0;
            for (int i = 0; i < Array.Length; i++)
            {
                // Example: {10,20,30,40} with Position 1 and NumOfBytes 2 gives {10,40}.
                if (i < Position || i >= Position + NumOfBytes)
                {
                    Output[OutputPlace] = Array[i];
                    OutputPlace++;
                }
            }
            return Output;
        }

        /// <summary>
        /// Inserts bytes at the specified position and returns a new array.
        /// </summary>
        /// <param name="Array">The array to add bytes to.</param>
        /// <param name="Position">Where to start entering bytes.</param>
        /// <param name="BytesToAdd">The number of elements to insert at the specified location.</param>
        public static byte[] InsertBytes(byte[] Array, int Position, byte[] BytesToAdd)
        {
            if (Array == null) throw new ArgumentNullException(nameof(Array));
            if (BytesToAdd == null) throw new ArgumentNullException(nameof(BytesToAdd));
            if (Position < 0 || Position > Array.Length) throw new ArgumentOutOfRangeException(nameof(Position));

            byte[] Output = new byte[Array.Length + BytesToAdd.Length];
            int ArrayPlace = 0;
            for (int i = 0; i < Output.Length; i++)
            {
                //This copies over the original array to the new array, inserting our element from the BytesToAdd list.
                if (i < Position || i >= Position + BytesToAdd.Length)
                {
                    Output[i] = Array[ArrayPlace];
                    ArrayPlace++;
                }
                else
                {
                    Output[i] = BytesToAdd[i - Position];
                }
            }
            return Output;
        }

        /// <summary>
        /// Converts a byte array (least significant byte to most significant byte) to a uint.
        /// </summary>
        /// <param name="Data">The data to convert into the uint.</param>
        /// <remarks>The first value in the array is the lowest order byte.</remarks>
        public static uint BytesToUInt(byte[] Data)
        {
            if (Data == null) throw new ArgumentNullException(nameof(Data));
            if (Data.Length == 0) throw new ArgumentOutOfRangeException(nameof(Data), "Length has to be greater than zero.");

            uint Output = 0;
            for (int i = 0; i < Data.Length; i++)
            {
                // Only the low four bytes count; from index 4 the shift amount wraps modulo 32 and
                // adds onto the low bytes.
                Output = Output + ((uint) Data[i] << (i * 8));
            }
            return Output;
        }

        /// <summary>
        /// Converts a byte array (least significant byte to most significant byte) to an array of ints where each int is WordBytelLength long.
        /// </summary>
        /// <param name="Data">The array to convert.</param>
        /// <param name="WordByteLength">How many bytes make up each int.</param>
        /// <remarks>The maximum value allowed for the WordByteLength is limited to the size of an Int (4).</remarks>
        public static int[] BytesToInts(byte[] Data, int WordByteLength)
        {
            if (Data == null) throw new ArgumentNullException(nameof(Data));
            if (Data.Length == 0) throw new ArgumentOutOfRangeException(nameof(Data), "Array is empty.");
            if (WordByteLength < 1 || WordByteLength > 4) throw new ArgumentOutOfRangeException(nameof(WordByteLength), "Must be between 1 and 4.");
            if (Data.Length % WordByteLength > 0) throw new ArgumentException("Data must be in multiples of the word byte length.", nameof(Data));

            int[] Output = new int[Data.Length / WordByteLength];
            for (int i = 0; i < Output.Length; i++)
            {
                if (WordByteLength == 1)
                {
                    Output[i] = Data[i];
                }
                else
                {
                    for (int j = 0; j < WordByteLength; j++)
                    {
                        // Each word is little-endian. With a length of 4 and a top byte of 0x80 or
                        // more, the result is negative.
                        Output[i] = Output[i] + (Data[i * WordByteLength + j] << (j * 8));
                    }
                }
            }
            return Output;
        }

        /// <summary>
        /// Creates a byte array and repopulates the value for each array element.
        /// </summary>
        /// <param name="Size">The size of the array to create.</param>
        /// <param name="FillValue">The value to fill the array with.</param>
        public static byte[] CreateArray(int Size, byte FillValue)
        {
            if (Size <= 0) throw new ArgumentOutOfRangeException(nameof(Size), "Size cannot be zero or negative.");

            byte[] Output = new byte[Size];
            for (int i = 0; i < Output.Length; i++)
            {
                Output[i] = FillValue;
            }
            return Output;
        }

        /// <summary>
        /// Extracts the lower byte from a number.
        /// </summary>
        /// <param name="Num">The number to convert.</param>
        /// <returns>A byte representing the lower byte in the number.  The fraction is rounded away first.</returns>
        public static byte GetLowByte(double Num)
        {
            if (Num < 0) throw new ArgumentOutOfRangeException(nameof(Num), "Cannot be negative.");
            // Math.Round uses banker's rounding, so 2.5 gives 2 and 3.5 gives 4; the modulo then
            // keeps the low byte, for example 300 gives 44.
            return (byte) (Math.Round(Num, 0) % 256);
        }

        /// <summary>
        /// Extracts the upper byte from a number.
        /// </summary>
        /// <param name="Num">The number to convert.</param>
        /// <returns>A byte representing the upper byte in the number.  The fraction is rounded away first.</returns>
        public static byte GetHighByte(double Num)
        {
            if (Num < 0) throw new ArgumentOutOfRangeException(nameof(Num), "Cannot be negative.");
            // Convert.ToInt32 also rounds half to even before the division. 511 gives 1, and
            // values of 65536 or more wrap when cast to byte.
            return (byte) (Convert.ToInt32(Num) / 256);
        }

        /// <summary>
        /// Provides a linear interpolation between points.
        /// </summary>
        /// <param name="Xval">The value to look up in the X table to match a value in the Y table.</param>
        /// <param name="XTable">The data to give X axis coordinates for.</param>
        /// <param name="YTable">The data to give Y axis values for.</param>
        /// <remarks>This method requires that both the XTable and YTable be of the same size.</remarks>
        public static double Interpolate(double Xval, double[] XTable, double[] YTable)
        {
            //Parameter checks and setup.
            if (XTable == null) throw new ArgumentNullException(nameof(XTable));
            if (XTable.Length == 0) throw new ArgumentOutOfRangeException(nameof(XTable), "Table cannot be empty.");
            if (YTable == null) throw new ArgumentNullException(nameof(YTable));
            if (YTable.Length == 0) throw new ArgumentOutOfRangeException(nameof(YTable), "Table cannot be empty.");
            if (XTable.Length != YTable.Length) throw new ArgumentException("The X and Y tables must be the same size.", nameof(YTable));

            double Output;
            // Out-of-range inputs clamp to the end Y values. The XTable is assumed to be
            // ascending.
            if (Xval <= XTable[0])
            {
                Output = YTable[0];
            }
            else if (Xval >= XTable[XTable.Length - 1])
            {
                Output = YTable[XTable.Length - 1];
            }
            else
            {
                //We are between so this is the actual calculation.
                int Index = FindIndex(Xval, XTable);
                int Index2 = Index + 1;
                // Example: X {0,10}, Y {0,100}, Xval 2.5 gives 0 + 100 * 0.25 = 25.
                Output = YTable[Index] + ((YTable[Index2] - YTable[Index]) * ((Xval - XTable[Index]) / (XTable[Index2] - XTable[Index])));
            }

            return Output;
        }

        private static int FindIndex(double Xval, double[] Xtable)
        {
            //Handle out of bounds.
            if (Xval <= Xtable[0]) return 0;
            if (Xval >= Xtable[Xtable.Length - 1]) return Xtable.Length - 1;

            //Handle in bounds.
            for (int i = 0; i < Xtable.Length - 1; i++)
            {
                //We are who we are (>=) or in between loowwww (<) and high (>) values.
                if (Xtable[i] <= Xval && Xtable[i + 1] > Xval)
                {
                    return i;
                }
            }
            // Can only be reached when the table is not ascending, so no segment brackets the
            // value.
            throw new InvalidOperationException("Index not found.");
        }
    }
}
