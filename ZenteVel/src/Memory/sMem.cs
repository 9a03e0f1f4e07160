/*
 * Describes where one variable lies in memory (address, byte count, optional bit range, byte
 * order, memory type and section) and how many bits it takes. Mem uses lists of these as layouts:
 * it packs read data into one bit stream, and it splits write data back out into segments in list
 * order.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.Memory {
    /// <summary>
    /// Describes a variable in memory. Used to convert memory to and from variables.
    /// </summary>
    public class sMem {
        //--------------------------------------------------------------
        // Private fields

        private int _NumOfBytes = 1;

        private long _Address;

        /// <summary>
        /// The defaults describe one whole byte at bit 0 in section 0 of type Mem, so a new
        /// instance is byte-wise.
        /// </summary>
        private byte _StartBit = 0;
        private byte _NumOfBits = 8;
        private MSbEnum _msb = MSbEnum.bit7;
        /// <summary>
        /// First makes Mem reverse the byte order through ArrangeMsbLast on both read and write.
        /// The default, Last, keeps bytes as stored.
        /// </summary>
        private MSBEnum _MSB = MSBEnum.Last;
        private bool _NoWriteOptimization = false;
        private EMemType _Type = EMemType.Mem;
        private int _Section = 0;

        //--------------------------------------------------------------
        // Public static methods

        public static int GetDataSizeInBits(List<sMem> Mems) {
            // A null layout counts as zero bits, so GetDataSizeToNearestByte also returns zero.
            if (Mems == null) {
                return 0;
            }

            int bits = 0;

            foreach(sMem Mem in Mems) {
                bits += Mem.GetDataSizeInBits();
            }

            return bits;
        } // GetDataSizeInBits

        public static int GetDataSizeToNearestByte(List<sMem> Mems) {
            int size = GetDataSizeInBits(Mems);

            // Rounds up to whole bytes. For example, a layout of one full byte plus a 3-bit field
            // gives 11 bits, which with 8 bits per byte returns 2.
            if(size%Constants.Bits_in_a_byte==0) {
                return size / Constants.Bits_in_a_byte;
            }

            return size / Constants.Bits_in_a_byte + 1;
        } // GetDataSizeToNearestByte

        //--------------------------------------------------------------
        // Accessors

        public long Address {
            get {return _Address;}
            set {_Address = value;}
        }

        public int NumOfBytes {
            get { return _NumOfBytes; }
            set { _NumOfBytes = value; }
        }

        public byte StartBit {
            get {return _StartBit;}
            set {_StartBit = value;}
        }

        public byte NumOfBits {
            get {return _NumOfBits;}
            set {_NumOfBits = value;}
        }

        public MSbEnum msb { get { return _msb; } set { _msb = value; } }

        public MSBEnum MSB {
            get {return _MSB;}
            set {_MSB = value;}
        }

        public bool NoWriteOptimization {
            get {return _NoWriteOptimization;}
            set { _NoWriteOptimization = value;}
        }

        public EMemType Type {
            get {return _Type;}
            set { _Type = value;}
        }

        public int Section {
            get {return _Section;}
            set {_Section = value;}
        }

        /// <summary>
        /// A field is per-bit when it starts inside a byte or its bit count is not a whole number
        /// of bytes. StartBit 0 with 8 or 16 bits is byte-wise, while StartBit 3, or 12 bits, is
        /// per-bit.
        /// </summary>
        public bool IsPerBit {
            get {
                if (StartBit != 0) {
                    return true;
                }

                if((NumOfBits%Constants.Bits_in_a_byte)!=0) {
                    return true;
                }

                return false;
            }
        }

        //--------------------------------------------------------------
        // Constructors

        public sMem() {
        }

        //--------------------------------------------------------------
        // Public methods

        /// <summary>
        /// Get the number of bits this structure represents.
        /// </summary>
        /// <returns>An integer.</returns>
        public int GetDataSizeInBits() {
            // Byte-wise fields ignore NumOfBits and are sized from NumOfBytes. The default single
            // byte gives 8 bits, and a per-bit field of 5 bits gives 5.
            if(IsPerBit) {
                return _NumOfBits;
            }

            return _NumOfBytes * Constants.Bits_in_a_byte;
        }
    } // sMem
} // ZenteVel.Memory
