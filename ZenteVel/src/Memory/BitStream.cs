/*
 * Holds a growable sequence of bits in a byte array, written from the low bit of each byte upward,
 * with a write end (_BitPosition) and a separate read cursor (_SeekBitPosition). Appends go
 * through AddBits, which grows the array with ResizeBackingByteArray before OR-ing bits in. Reads
 * go through SeekBits, which consumes bits in order by moving only the read cursor. PeekAtBit and
 * SetBit address bits by absolute index without touching the cursor. The static CreateBitMask and
 * RightShiftBytes helpers work on plain bytes, and equality compares backing bytes.
 */
using System;
using System.Globalization;
using ZenteVel.Utility;

namespace ZenteVel.Memory
{
    public class BitStream
    {
        // PATTERN - BitStreams save/write data from the LSB to the MSB in a byte array.
        
        private byte[] _ByteArray = new byte[0];
        /// <summary>
        /// Count of bits written so far, which is also the index where the next appended bit lands;
        /// reads are never allowed past it.
        /// </summary>
        private int _BitPosition = 0;
        /// <summary>
        /// Index of the next bit SeekBits will return; only SeekBits advances it and nothing moves
        /// it back, so each bit is read once in order.
        /// </summary>
        private int _SeekBitPosition = 0;

        public BitStream() { }
        
        /// <summary>
        /// The caller's array itself is kept, not a copy, and all of its bits count as written;
        /// later writes that fit inside it change the caller's array, and reading starts at bit 0.
        /// </summary>
        public BitStream(byte[] ByteArray)
        {
            if (ByteArray == null) throw new ArgumentNullException(nameof(ByteArray));

            _ByteArray = ByteArray;
            _BitPosition = ByteArray.Length * Constants.Bits_in_a_byte;
        }
        
        /// <summary>
        /// With commas each part is a decimal byte, so "1,2,255" gives three bytes and 24 bits;
        /// without a comma the text is parsed as an Int32 and passed to General.ConvertToByteArray;
        /// null leaves the stream empty.
        /// </summary>
        public BitStream(string Value)
        {
            if (Value != null)
            {
                string[] Parts = Value.Split(',');

                if (Parts.Length > 1)
                {
                    _ByteArray = new byte[Parts.Length];

                    for (int Index = 0; Index < Parts.Length; Index++)
                    {
                        _ByteArray[Index] = Convert.ToByte(Parts[Index], CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    _ByteArray = General.ConvertToByteArray((long)Convert.ToInt32(Value, CultureInfo.InvariantCulture));
                }

                _BitPosition = _ByteArray.Length * Constants.Bits_in_a_byte;
            }
        }

        public bool IsEmpty
        {
            get
            {
                if (_BitPosition == 0)
                {
                    return true;
                }

                return false;
            }
        }

        public int NumOfBitsUnRead { get { return (_BitPosition - _SeekBitPosition); } }
        /// <summary>
        /// Scans the whole backing array rather than stopping at the write end, so an empty stream
        /// also counts as all zero.
        /// </summary>
        public bool IsAllBitsZero
        {
            get
            {
                if (_BitPosition == 0) return true;

                for (int index = 0; index < _ByteArray.Length; index++)
                {
                    if (_ByteArray[index] != 0) return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Add_ values are derived from the write end and Seek_ values from the read cursor; for
        /// position 13 they give byte index 1, bit 5 within that byte, and 3 bits left in it.
        /// </summary>
        private byte Add_NumOfBitsLeftInCurrentByte { get { return NumOfBitsLeftInCurrentByte(_BitPosition); } }
        private byte Add_ByteBitPositionOfNextBit { get { return PositionOfBitInByte(_BitPosition); } }
        private int Add_ByteIndexOfNextBit { get { return ByteIndexOfBit(_BitPosition); } }

        private byte Seek_NumOfBitsLeftInCurrentByte { get { return NumOfBitsLeftInCurrentByte(_SeekBitPosition); } }
        private byte Seek_ByteBitPositionOfNextBit { get { return PositionOfBitInByte(_SeekBitPosition); } }
        private int Seek_ByteIndexOfNextBit { get { return ByteIndexOfBit(_SeekBitPosition); } }

        /// <summary>
        /// A request past the unread bits is cut to whole bytes rounded up; with 12 bits unread,
        /// asking for 3 bytes returns 2, the first with 8 bits and the second with the last 4 in
        /// its low bits.
        /// </summary>
        public byte[] SeekBytes(int NumOfBytes)
        {
            if (_BitPosition == 0) throw new InvalidOperationException("The BitStream is empty.");

            if ((NumOfBytes * Constants.Bits_in_a_byte) > NumOfBitsUnRead)
            {
                NumOfBytes = (NumOfBitsUnRead / Constants.Bits_in_a_byte) + ((NumOfBitsUnRead % Constants.Bits_in_a_byte) != 0 ? 1 : 0);
            }

            byte[] Data = new byte[NumOfBytes];

            for (int ByteToSeek = 0; ByteToSeek < NumOfBytes; ByteToSeek++)
            {
                Data[ByteToSeek] = SeekBits(Math.Min(Constants.Bits_in_a_byte, NumOfBitsUnRead));
            }

            return Data;
        }

        /// <summary>
        /// Reads NumOfBitsToSeek bits from the read cursor and places them in the result starting
        /// at bit StartBit, so the array is sized to cover StartBit plus the bits read; with
        /// nothing left unread, a single zero byte is returned.
        /// </summary>
        public byte[] SeekBitsWithOffset(int StartBit, int NumOfBitsToSeek)
        {
            if (_BitPosition == 0) throw new InvalidOperationException("The BitStream is empty.");

            byte[] Data = new byte[1];

            // if we reached the end of the source data thne just return a one byte array.
            if (NumOfBitsUnRead != 0)
            {
                // limit to amount available.
                if (NumOfBitsToSeek > NumOfBitsUnRead)
                {
                    NumOfBitsToSeek = NumOfBitsUnRead;
                }
                
                // Build the array to be large enough to accomodate the StartBit and NumOfBitsToSeek.
                Data = new byte[(StartBit + NumOfBitsToSeek) /
                                Constants.Bits_in_a_byte +
                                (((StartBit + NumOfBitsToSeek) % Constants.Bits_in_a_byte != 0)? 1 : 0)];

                // move the pointer to the current Data location.
                int DataIndex = StartBit / Constants.Bits_in_a_byte;

                // Get bit information on where we are in the byte and where we will end up.
                int NumOfBitsFromStartBitToEndOfByte = Constants.Bits_in_a_byte - StartBit % Constants.Bits_in_a_byte;
                // Worked case: StartBit 3 and 10 bits give a 2-byte array; 5 bits fit before the
                // end of byte 0, are read and shifted up 3 into bits 3 to 7, then no full byte is
                // left and the last 5 bits fill the low end of byte 1.
                NumOfBitsFromStartBitToEndOfByte = NumOfBitsFromStartBitToEndOfByte > NumOfBitsToSeek? NumOfBitsToSeek
                                                   : NumOfBitsFromStartBitToEndOfByte;

                // Check if an offset is needed in the first byte.
                if (NumOfBitsFromStartBitToEndOfByte < Constants.Bits_in_a_byte)
                {
                    // Get the offset value to move the bits to start at byte 0 in the Data byte array.
                    int BitsToMove = StartBit % Constants.Bits_in_a_byte;

                    // Get only the bits contained in the start byte and shift up to them to aline with Data position.
                    Data[DataIndex] = (byte)(SeekBits(NumOfBitsFromStartBitToEndOfByte) << BitsToMove);

                    NumOfBitsToSeek -= NumOfBitsFromStartBitToEndOfByte;
                    DataIndex++;
                }

                // Get the total number of full bytes we need to fill the temp byte array with.
                int NumOfBytes = NumOfBitsToSeek / Constants.Bits_in_a_byte;
                
                // Add each byte into the temp byte array.
                for (int Index = 0; Index < NumOfBytes; Index++)
                {
                    // Once the partial first byte is done, output and input stay byte aligned, so
                    // whole bytes copy straight across.
                    Data[DataIndex] = SeekBits(Constants.Bits_in_a_byte);
                    NumOfBitsToSeek -= Constants.Bits_in_a_byte;
                    DataIndex++;
                }
                
                // Add any extra bits that made the NumOfBitsToSeek odd and non even byte aline.
                if (NumOfBitsToSeek > 0)
                {
                    // Leftover bits fill the low end of the last byte, matching the LSB-first
                    // layout.
                    Data[DataIndex] = SeekBits(NumOfBitsToSeek);
                }
            }

            return Data;
        }

        /// <summary>
        /// Returns the backing array itself, so a caller that changes it changes the stream.
        /// </summary>
        public byte[] PeekAll()
        {
            return _ByteArray;
        }

        /// <summary>
        /// Tests a bit by absolute index, counting from the low bit of byte 0, and leaves the read
        /// cursor where it is.
        /// </summary>
        public bool PeekAtBit(int BitPosition)
        {
            if (BitPosition < 0) throw new ArgumentOutOfRangeException(nameof(BitPosition), "Cannot be negative.");
            if (BitPosition >= _BitPosition)
            {
                throw new ArgumentOutOfRangeException(nameof(BitPosition),
                    "Outside of the bit stream.");
            }

            int ByteIndex = ByteIndexOfBit(BitPosition);
            int BitPositionInByte = PositionOfBitInByte(BitPosition);

            // Pull a byte with just the one bit set in it to test.
            if ((_ByteArray[ByteIndex] & (1 << BitPositionInByte)) == 1 << BitPositionInByte)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only ever sets a bit to 1. Add decides just what happens past the write end: grow the
        /// stream so this bit becomes its last, or throw; for an in-range position the bit is set
        /// either way.
        /// </summary>
        public void SetBit(int BitPosition, bool Add)
        {
            if (BitPosition >= _BitPosition)
            {
                if (Add)
                {
                    ResizeToFit(BitPosition);
                }
                else
                {
                    throw new ArgumentOutOfRangeException(nameof(BitPosition), "BitPosition does not exist.");
                }
            }

            // get the ByteArray index
            int ByteIndex = ByteIndexOfBit(BitPosition);

            // find byte bit position
            int BitPositionInByte = PositionOfBitInByte(BitPosition);

            // Turn bit to 1.
            _ByteArray[ByteIndex] |= (byte)(1 << BitPositionInByte);
        }

        /// <summary>
        /// Growing once for all bytes up front means each AddBits call finds room already there and
        /// does not reallocate again.
        /// </summary>
        public void AppendBytes(byte[] DataToAdd)
        {
            if (DataToAdd == null) throw new ArgumentNullException(nameof(DataToAdd));
            if (DataToAdd.Length < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(DataToAdd),
                    "Length must be at least one.");
            }

            ResizeBackingByteArray(_BitPosition + (DataToAdd.Length * Constants.Bits_in_a_byte) - 1);

            foreach (byte Data in DataToAdd)
            {
                AddBits(Constants.Bits_in_a_byte, Data);
            }
        }

        /// <summary>
        /// Takes the lowest NumOfBits bits of Value, byte 0 first; for 12 bits that is all of
        /// Value[0] and then the low 4 bits of Value[1].
        /// </summary>
        public void AppendBits(byte[] Value, int NumOfBits)
        {
            if (Value == null) throw new ArgumentNullException(nameof(Value));

            if ((Value.Length * Constants.Bits_in_a_byte) < NumOfBits)
            {
                throw new ArgumentOutOfRangeException(nameof(Value),
                    "Value is too small.");
            }

            if (NumOfBits < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(NumOfBits),
                    "Must be one or greater.");
            }

            // Grows once up front, so each AddBits call below already finds room.
            ResizeBackingByteArray(_BitPosition + NumOfBits - 1);

            if (NumOfBits < Constants.Bits_in_a_byte)
            {
                AddBits(NumOfBits, Value[0]);
            }
            else
            {
                int Data = 0;
                int Bytes = NumOfBits / Constants.Bits_in_a_byte;

                for (int Index = 0; Index < Bytes; Index++, Data++)
                {
                    AddBits(Constants.Bits_in_a_byte, Value[Data]);
                }

                // Remainder
                if ((NumOfBits % Constants.Bits_in_a_byte) != 0)
                {
                    AddBits(NumOfBits % Constants.Bits_in_a_byte, Value[Data]);
                }
            }
        }

        /// <summary>
        /// Makes BitPosition the last written bit; for a 1-byte stream, asking for bit 10 gives 2
        /// bytes and 11 bits, with bits 8 and 9 left zero. A position already inside the stream
        /// changes nothing, and the read cursor is never moved.
        /// </summary>
        public void ResizeToFit(int BitPosition)
        {
            if (BitPosition < _BitPosition) return;

            ResizeBackingByteArray(BitPosition);

            // Make bit position uderneath the BitPosition value.
            _BitPosition = BitPosition + 1;
        }

        /// <summary>
        /// Compares backing bytes only, so streams with different bit counts or read cursors but
        /// the same bytes are equal.
        /// </summary>
        public override bool Equals(object Obj)
        {
            if (Obj == null) return false;

            if (!(Obj is BitStream Value)) return false;

            if ((object)this == Obj) return true;

            if (_ByteArray.Length != Value._ByteArray.Length) return false;

            for (int index = 0; index < _ByteArray.Length; index++)
            {
                if (_ByteArray[index] != Value._ByteArray[index]) return false;
            }

            return true;
        }

        /// <summary>
        /// Same byte-by-byte test as Equals, with two nulls equal and one null unequal.
        /// </summary>
        public static bool operator ==(BitStream a, BitStream b)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }

            if (a._ByteArray.Length != b._ByteArray.Length) return false;

            for (int Index = 0; Index < a._ByteArray.Length; Index++)
            {
                if (a._ByteArray[Index] != b._ByteArray[Index]) return false;
            }

            return true;
        }

        public static bool operator !=(BitStream a, BitStream b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Makes NumOfBits one bits and moves them up to StartBit; StartBit 2 with 3 bits gives
        /// 0b00011100, which is 28.
        /// </summary>
        public static byte CreateBitMask(int StartBit, int NumOfBits)
        {
            if (StartBit < 0 || StartBit > Constants.Last_Bit_Position_In_a_byte) throw new ArgumentOutOfRangeException(nameof(StartBit));
            if (NumOfBits < 1 || NumOfBits > Constants.Bits_in_a_byte) throw new ArgumentOutOfRangeException(nameof(NumOfBits));
            
            if ((StartBit + NumOfBits) > Constants.Bits_in_a_byte)
            {
                throw new InvalidOperationException("StartBit and NumOfBits are not contained in one byte.");
            }

            byte BitMask = 0;

            for (int Index = 0; Index < NumOfBits; Index++)
            {
                BitMask += (byte)(1 << Index);
            }

            BitMask <<= StartBit;

            return BitMask;
        }

        /// <summary>
        /// Treats the array as one little-endian number, byte 0 lowest, and shifts it toward byte 0
        /// with zeros filling the top; the result always has the input's length. Shifts of under 8
        /// bits change the given array in place and return it, while larger shifts return a new
        /// array.
        /// </summary>
        public static byte[] RightShiftBytes(byte[] Data, int ShiftNum)
        {
            // PATTERN - Right shift for bytes always drops the last bits on the end of the byte array.
            if (Data == null) throw new ArgumentNullException(nameof(Data));
            if (Data.Length < 1) throw new ArgumentOutOfRangeException(nameof(Data), "Data must be at least one byte in size.");
            if (ShiftNum < 0) throw new ArgumentOutOfRangeException(nameof(ShiftNum), "ShiftNum must be 0 or greater.");

            // A shift of every bit or more leaves nothing, so a zeroed array of the same length is
            // returned.
            if (ShiftNum >= Data.Length * Constants.Bits_in_a_byte)
            {
                Data = new byte[Data.Length];
            }
            else if (ShiftNum != 0)
            {
                int BytesToDrop = ShiftNum / Constants.Bits_in_a_byte;

                // If we have some to drop then drop.
                // We are picking up the front bytes and moving the to make it a shorter array.
                if (BytesToDrop > 0)
                {
                    // Whole-byte drops are a copy down by BytesToDrop bytes; only the shift left
                    // within a byte remains after that.
                    byte[] NewData = new byte[Data.Length];
                    Array.Copy(Data, BytesToDrop, NewData, 0, Data.Length - BytesToDrop);
                    Data = NewData;
                    ShiftNum %= Constants.Bits_in_a_byte;
                }

                // Now just rotate data.
                if ((ShiftNum > 0) && ((Data.Length > 1)))
                {
                    // Each byte takes its own high bits plus the low bits of the byte above;
                    // shifting [0x34, 0x12] by 4 gives 0x03 + 0x20 = 0x23 and then 0x01, so 0x1234
                    // becomes 0x0123.
                    byte DropMask = CreateBitMask(0, ShiftNum);

                    for (int Index = 0; Index < (Data.Length - 1); Index++)
                    {
                        Data[Index] = (byte)((Data[Index] >> ShiftNum) + ((Data[Index + 1] & DropMask) <<
                                      (Constants.Bits_in_a_byte - ShiftNum)));
                    }
                }

                // Shift off the bottom byte bits.
                Data[Data.Length - 1] >>= ShiftNum;
            }

            return Data;
        }

        /// <summary>
        /// Writes the low NumOfBits (1 to 8) of Value at the write end. The bits can span two
        /// bytes, the first OR-ed in above the existing bits and the rest set into the next byte.
        /// </summary>
        private void AddBits(int NumOfBits, byte Value)
        {
            if (NumOfBits < 1 || NumOfBits > Constants.Bits_in_a_byte)
            {
                throw new ArgumentOutOfRangeException(nameof(NumOfBits),
                    "Must be between 1 and 8");
            }

            ResizeBackingByteArray(_BitPosition + NumOfBits - 1);

            // A zero value only advances the write end and relies on grown bytes starting at zero.
            if (Value != 0)
            {
                // mask off any upper bits.
                Value &= CreateBitMask(0, NumOfBits);
                byte BitsLeftInCurrentByte = Add_NumOfBitsLeftInCurrentByte;
                
                // Shift value to aline wiht bit Position
                _ByteArray[Add_ByteIndexOfNextBit] |= (byte)((Value << Add_ByteBitPositionOfNextBit) & 0xFF);

                // check if one byte is enough to store it.
                if (BitsLeftInCurrentByte < NumOfBits)
                {
                    // Worked case: at position 6, writing 5 bits of 23 (0b10111) puts 0b11 into
                    // bits 6 and 7 of the current byte, and 23 >> 2 = 5 into the next byte; the
                    // write end becomes 11.
                    _ByteArray[Add_ByteIndexOfNextBit + 1] = (byte)(Value >> BitsLeftInCurrentByte);
                }
            }

            _BitPosition += NumOfBits;
        }

        /// <summary>
        /// Returns the next NumOfBits (1 to 8) bits at the low end of a byte and advances the
        /// cursor by that many. Asking for more than are unread throws rather than returning a
        /// short value.
        /// </summary>
        private byte SeekBits(int NumOfBits)
        {
            if (NumOfBits < 1 || NumOfBits > Constants.Bits_in_a_byte)
            {
                throw new ArgumentOutOfRangeException(nameof(NumOfBits),
                    "Must be between 1 and 8");
            }

            if (NumOfBits > NumOfBitsUnRead)
            {
                throw new InvalidOperationException("Asking for more bites than available.");
            }

            byte Value = 0;
            byte BitsLeftInCurrentByte = Seek_NumOfBitsLeftInCurrentByte;

            // Create bit mask
            byte BitMask = CreateBitMask(Seek_ByteBitPositionOfNextBit, NumOfBits <= BitsLeftInCurrentByte ?
                                         NumOfBits : BitsLeftInCurrentByte);

            // Reading back the bits AddBits wrote above: at cursor 6, mask 0xC0 gives 3, then the
            // next byte masked with 7 gives 5, which is shifted up 2 and added to make 23.
            Value = (byte)((_ByteArray[Seek_ByteIndexOfNextBit] & BitMask) >> Seek_ByteBitPositionOfNextBit);

            if (BitsLeftInCurrentByte < NumOfBits)
            {
                byte BitMask2 = CreateBitMask(0, (byte)(NumOfBits - BitsLeftInCurrentByte));

                Value += (byte)((_ByteArray[Seek_ByteIndexOfNextBit + 1] & BitMask2) << BitsLeftInCurrentByte);
            }

            _SeekBitPosition += NumOfBits;
            return Value;
        }

        /// <summary>
        /// Makes sure the bit at index BitPosition has a byte, growing to exactly the bytes needed
        /// and keeping existing content; index 16 on a 2-byte array grows it to 3 bytes. The write
        /// end is not moved here.
        /// </summary>
        private void ResizeBackingByteArray(int BitPosition)
        {
            if (BitPosition < (_ByteArray.Length * Constants.Bits_in_a_byte)) return;

            byte[] NewArray = new byte[ByteIndexOfBit(BitPosition) + 1];
            Array.Copy(_ByteArray, NewArray, _ByteArray.Length);

            _ByteArray = NewArray;
        }

        /// <summary>
        /// Byte holding the bit; bit 13 is in byte 1.
        /// </summary>
        private static int ByteIndexOfBit(int BitPosition)
        {
            return BitPosition >> Constants.Shift_Three;
        }

        /// <summary>
        /// Bit offset within its byte, counted from the low bit; bit 13 is bit 5 of its byte.
        /// </summary>
        private static byte PositionOfBitInByte(int BitPosition)
        {
            return (byte)(BitPosition % Constants.Bits_in_a_byte);
        }

        /// <summary>
        /// Bits from this position to the end of its byte, inclusive, so a byte-aligned position
        /// gives 8, not 0.
        /// </summary>
        private static byte NumOfBitsLeftInCurrentByte(int BitPosition)
        {
            return (byte)(Constants.Bits_in_a_byte - (BitPosition % Constants.Bits_in_a_byte));
        }
    }
}
