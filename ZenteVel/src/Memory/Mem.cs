using System;
using System.Collections;
using System.Collections.Generic;

using ZalnoRix;
using ZalnoRix.Main;

using ZenteVel.Utility;

namespace ZenteVel.Memory {

    /// <summary>
    /// Implements a memory container. Can store one or more chunks of memory, each chunk
    /// represents a consecutive block of memory.
    /// </summary>
    public class Mem {
        //--------------------------------------------------------------
        // Private members

        // We may be asked at any point in time - diff the contents of this memory against the data in _MemReadFromDevice
        private Mem _MemReadFromDevice;

        /// <summary>
        /// Sections are matched by memory type and section number; FindOrCreateSection creates a
        /// section on first lookup, so reading a section can still add an empty entry here.
        /// </summary>
        private List<MemSection> _Sections = new List<MemSection>();

        //--------------------------------------------------------------
        // Constructors

        public Mem() {
        }

        /// <summary>
        /// Create a memory container that holds a single data segment. Defaults to EMemType.Mem and Section 0.
        /// </summary>
        /// <param name="Ds">The data segment to hold in the new container.</param>
        public Mem(DataSegment Ds) {
            Add(Ds);
        }

        //--------------------------------------------------------------
        // Accesors

        public List<MemSection> Sections {
            get{return _Sections;}
        }

        /// <summary>
        /// Set this before UpdateMemToWrite or RemoveDuplicates. Bit fields merge into its bytes,
        /// and RemoveDuplicates dereferences it with no null check.
        /// </summary>
        public Mem MemToDiffWith {
            get {return _MemReadFromDevice;}
            set {_MemReadFromDevice = value;}
        }

        //--------------------------------------------------------------
        // Public methods

        /// <summary>
        /// Access a single memory segment. You can see the container as a sequence of segments,
        /// where the first segment may be defined by memory type (EMemType) and memory section (section number).
        /// This allows us to retrieve the address and associated type and memory section, but since we read all
        /// types and sections in one command, for convenience you can just use GetByteArrayForRead().
        /// </summary>
        /// <param name="index">Value between 0 and what is returned by Count().</param>
        /// <returns>A MemSegment.</returns>
        public MemSegment this[int index] {
            get {
                if(index < 0) {
                    throw new ArgumentOutOfRangeException(nameof(index), "Cannot be negative.");
                }

                // Segments are numbered across sections in list order. With sections holding 2 and
                // 3 segments, index 3 maps to the second section's segment 1.
                int i = 0;
                foreach (MemSection Section in _Sections) {
                    if(Section.Data.Count + i > index) {
                        return new MemSegment(Section.MemoryType, Section.MemorySection, Section.Data[index - i]);
                    }
                    i += Section.Data.Count;
                } // foreach 

                throw new ArgumentOutOfRangeException(nameof(index), "Out of bounds.");
            } // get
        } // indexer

        /// <summary>
        /// Check if this memory container is empty.
        /// </summary>
        public bool IsEmpty() {
            bool Res = true;

            foreach(MemSection Section in _Sections) {
                if(Section.Data.Count > 0) {
                    Res = false;
                    break;
                }
            }

            return Res;
        } // IsEmpty

        /// <summary>
        /// Check how many addresses the container holds, across all memory types and numbers.
        /// </summary>
        public int Count() {
            int Res = 0;

            foreach (MemSection Section in _Sections) {
                Res += Section.Data.Count;
            }

            return Res;
        } // Count

        /// <summary>
        /// Create memory to write given a weakly typed tuple of data + mask, and a strongly typed definition of the memory layout.
        /// </summary>
        /// <param name="DataAndMask">Item1=Weakly typed Data. Item2=weakly typed mask.</param>
        /// <param name="MemoryMap">Memory layout.</param>
        public void UpdateMemToWrite(Tuple<byte[], byte[]> DataAndMask, List<sMem> MemoryMap) {
            if(MemoryMap == null) {
                throw new ArgumentNullException(nameof(MemoryMap));
            }

            // A null data array means nothing to write and is silently ignored, while a null
            // layout is an error.
            if(DataAndMask == null || DataAndMask.Item1 == null) {
                return;
            }

            if(DataAndMask.Item2 == null) {
                // With no mask, every bit in the layout is written. The mask length is the layout
                // size rounded up to whole bytes, so a 12-bit layout gives 2 bytes of 0xff.
                DataAndMask = new Tuple<byte[], byte[]>(DataAndMask.Item1, Numbers.CreateArray(sMem.GetDataSizeToNearestByte(MemoryMap), 0xff)); // Default mask shall mark all bits valid to write.
            }

            // Data and mask are read in step, one layout entry at a time, so both streams must
            // follow the layout order exactly.
            var WeaklyTypedData = new BitStream(DataAndMask.Item1);
            var WeaklyTypedMask = new BitStream(DataAndMask.Item2);

            foreach (sMem Mem in MemoryMap) {
                byte[] SubMask;

                DataSegment Newds = CreateDsForWrite(WeaklyTypedData, WeaklyTypedMask, Mem, out SubMask);

                // If an existing segment already covers this address range (or, for Keyval, this
                // start address), the new bytes are merged into it under the mask instead of
                // adding a second segment.
                if(!OverwriteExistingMemory(Newds, SubMask, Mem)) {
                    // Bit fields that are not merged into existing data take the device's other
                    // bits from the diff memory, when present.
                    if (Mem.IsPerBit) {
                        ProcessDsWithBits(Newds, Mem);
                    }
                    else {
                        FindOrCreateSection(Mem.Type, Mem.Section).Add(Newds);
                    }
                }
            } // foreach

        } // UpdateMemToWrite

        /// <summary>
        /// Add a list of data chunks (data segments) to this memory container.
        /// The list is added at the default memory type and section.
        /// </summary>
        /// <param name="DsList">A generic list of data segments.</param>
        public void AddRange(List<DataSegment> DsList) {
            FindOrCreateSection(EMemType.Mem, 0).AddRange(DsList);
        } // AddRange

        /// <summary>
        /// Add a data segment to this memory container. The data segment is added at the default memory type and section.
        /// </summary>
        /// <param name="Ds">The data segment to add.</param>
        public void Add(DataSegment Ds) {
            FindOrCreateSection(EMemType.Mem, 0).Add(Ds);
        }

        /// <summary>
        /// Add a data segment to this memory container. The data segment is added at the requested memory type and section.
        /// </summary>
        /// <param name="Ds">The data segment to add to the requested type and section.</param>
        /// <param name="MemType">The memory type to add the segment</param>
        /// <param name="MemSection">The memory section to add the segment.</param>
        public void Add(DataSegment Ds, EMemType MemType, int MemSection) {
            FindOrCreateSection(MemType, MemSection).Add(Ds);
        }

        /// <summary>
        /// Add a list of data chunks (data segments) to this memory container.
        /// The list is added at the requested memory type and memory section.
        /// </summary>
        /// <param name="DsList">A generic list of data segments.</param>
        /// <param name="MemType">The memory type this list contains.</param>
        /// <param name="MemSection">The memory section the list should be added to.</param>
        public void AddRange(List<DataSegment> DsList, EMemType MemType, int MemSection) {
            FindOrCreateSection(MemType, MemSection).AddRange(DsList);
        }

        /// <summary>
        /// Add read requests to the memory container according to a memory layout.
        /// Used to generate a read data request.
        /// </summary>
        /// <param name="Mems">Memory layout.</param>
        public void AddBytesForRead(List<sMem> Mems) {
            if (Mems == null) {
                throw new ArgumentNullException (nameof(Mems));
            }

            foreach (sMem Mem in Mems) {
                // A read request carries only the address and byte count, with no data.
                var Newds = new DataSegment(Mem.Address, Mem.NumOfBytes);
                FindOrCreateSection(Mem.Type, Mem.Section).Add(Newds);
            }

        } // AddBytesForRead

        public List<DataSegment> GetSectionData(EMemType Type, int Section) {
            return FindOrCreateSection(Type, Section).Data;
        }

        public List<DataSegment> GetSectionData() {
            return FindOrCreateSection(EMemType.Mem, 0).Data;
        }

        /// <summary>
        /// Create a byte array that represents all the memory that this memgory container holds,
        /// within the entire memory range. In locations that the container does not have, it will
        /// return bytes with the value 0.
        /// </summary>
        /// <returns>A byte array.</returns>
        public byte[] ConvertToByteArray() {
            // The result starts at address 0, not at the first segment, so bytes below the first
            // segment are zero-filled. Only the default type and section 0 are included.
            byte[] Res = new byte[0];

            MemSection Section = FindOrCreateSection(EMemType.Mem, 0);

            if (Section.Data.Count != 0) {
                long StartAddress = 0;
                // Size is the last segment's last address + 1, which assumes the segments are
                // sorted by address.
                Res = new byte[Section.Data[Section.Data.Count - 1].LastAddr - StartAddress + 1];

                long DstWriteAddress = Section.Data[0].StartAddress;
                for (int i = 0; i < Section.Data.Count; i++) {
                    Array.Copy(Section.Data[i].Bytes, 0, Res, DstWriteAddress, Section.Data[i].Length);
                    if (i < Section.Data.Count - 1) {
                        // The destination advances by the distance between start addresses, which
                        // keeps gaps between segments as zeros.
                        DstWriteAddress += Section.Data[i + 1].StartAddress - Section.Data[i].StartAddress;
                    }
                } // for
            } // if

            return Res;
        } // ConvertToByteArray

        /// <summary>
        /// Concatenates the layout's values in layout order into one bit-packed array. Returns
        /// false with an empty array as soon as any entry's data is not held here.
        /// </summary>
        public bool GetByteArrayForRead(List<sMem> Mems, out byte[] Result) {
            if(Mems == null) {
                throw new ArgumentNullException (nameof(Mems));
            }

            if(Mems.Count == 0) {
                throw new ArgumentOutOfRangeException(nameof(Mems), "List cannot be empty.");
            }

            var Ctx = new BitStream();

            foreach (sMem Mem in Mems) {
                MemSection Section = FindOrCreateSection(Mem.Type, Mem.Section);
                byte[] SectionData = null;

                // Keyval entries are looked up by start address only, and the stored length is
                // used instead of the requested NumOfBytes.
                if (Section.MemoryType== EMemType.Keyval) {
                    DataSegment Ds = DataSegment.GetFirstDsWithSameStartAddress(Mem.Address, Section.Data);
                    if(Ds != null) {
                        SectionData = new byte[Ds.Length];
                        Ds.Bytes.CopyTo(SectionData, 0);
                    }
                }
                else {
                    SectionData = DataSegment.GetBytes(Section.Data, Mem.Address, Mem.NumOfBytes);
                }

                if(SectionData == null) {
                    Result = new byte[0];
                    return false;
                }

                if (Mem.MSB == MSBEnum.First) {
                    // Reverses MSB-first data so the bit stream always works on LSB-first bytes.
                    SectionData = ArrangeMsbLast(SectionData);
                }

                if (Mem.IsPerBit) {
                    // Shift the data so that bit 0 will be the first bit to grab
                    SectionData = BitStream.RightShiftBytes(SectionData, Mem.StartBit);
                    Ctx.AppendBits(SectionData, Mem.NumOfBits);
                } else {
                    Ctx.AppendBytes(SectionData);
                }
            }

            Result = Ctx.PeekAll();
            return true;
        } // GetByteArrayForRead


        public void RemoveDuplicates() {
            foreach(MemSection Section in _Sections) {
                Section.RemoveDuplicates(_MemReadFromDevice.GetSectionData(Section.MemoryType, Section.MemorySection));
            }
        }

        /// <summary>
        /// Only Mem-type sections change here; see MemSection.Format.
        /// </summary>
        public void Format(bool IsRead) {
            foreach (MemSection Section in _Sections) {
                Section.Format(IsRead);
            }
        }

        //--------------------------------------------------------------
        // Private methods

        private MemSection FindOrCreateSection(EMemType Type, int Section) {
            MemSection Res = null;

            foreach(MemSection TempSection in _Sections) {
                if(TempSection.MemoryType == Type && TempSection.MemorySection==Section) {
                    Res = TempSection;
                    break;
                }
            }

            if (Res == null) {
                Res = new MemSection(Type, Section);
                _Sections.Add(Res);
            }

            return Res;
        }

        /// <summary>
        /// Create a memory segment from a chunk of bytes using a memory definition as guide.
        /// </summary>
        /// <param name="Data">Source of bytes.</param>
        /// <param name="Mask">Source of mask/</param>
        /// <param name="Mem">Must make sure that enough bytes are available for the definition in Mem</param>
        /// <returns>A data segment which content is defined by the fields in Mem.</returns>
        static private DataSegment CreateDsForWrite(BitStream Data, BitStream Mask, sMem Mem, out byte[] subMask) {
            var Newds = new DataSegment() {
                StartAddress = Mem.Address,
                Length = Mem.NumOfBytes
            };

            byte[] WriteData;

            if (Mem.IsPerBit == false) {
                // Whole-byte entries consume NumOfBytes from the streams. Bit entries consume
                // NumOfBits and place them at StartBit within the bytes returned.
                WriteData = Data.SeekBytes(Mem.NumOfBytes);
                subMask = Mask.SeekBytes(Mem.NumOfBytes);
            } else {
                WriteData = Data.SeekBitsWithOffset(Mem.StartBit, Mem.NumOfBits);
                subMask = Mask.SeekBitsWithOffset(Mem.StartBit, Mem.NumOfBits);
            }

            if (Mem.MSB == MSBEnum.First) {
                WriteData = ArrangeMsbLast(WriteData);
                subMask = ArrangeMsbLast(subMask);
            }

            // Pads short results with zero bytes so the segment is always NumOfBytes long. A
            // padded mask byte of 0 means "do not write".
            if (WriteData.Length < Mem.NumOfBytes) {
                byte[] DestData = new byte[Mem.NumOfBytes];
                Array.Copy(WriteData, 0, DestData, 0, WriteData.Length);
                WriteData = DestData;

                DestData = new byte[Mem.NumOfBytes];
                Array.Copy(subMask, 0, DestData, 0, subMask.Length);
                subMask = DestData;
            }

            Newds.Bytes = WriteData;
            // Carries the layout's opt-out so later duplicate removal can leave this segment
            // alone.
            Newds.PerformWriteOptimization = !Mem.NoWriteOptimization;

            return Newds;
        }

        private bool OverwriteExistingMemory(DataSegment Ds, byte[] Mask, sMem Mem) {
            DataSegment ContainingDs = FindOrCreateSection(Mem.Type, Mem.Section).GetContainingDs(Ds);
            if(ContainingDs != null) {
                ContainingDs.UpdateData(Ds, Mask);
                return true;
            }

            return false;
        }


        private void ProcessDsWithBits(DataSegment Ds, sMem Mem) {
            DataSegment DsToSetBitsIn;
            byte[] MemFromDevice = null;

            if(_MemReadFromDevice != null) {
                MemFromDevice = DataSegment.GetBytes(_MemReadFromDevice.GetSectionData(Mem.Type, Mem.Section), Ds.StartAddress, Ds.Length);
            }

            if(MemFromDevice==null) {
                DsToSetBitsIn = Ds;
            }
            else {
                // Only the field's own bits come from the new data; all other bits keep the
                // device's values, so writing a bit field does not clobber neighbouring fields.
                byte[] BitMask = CreateBitMask(Mem.StartBit, Mem.NumOfBits, Mem.NumOfBytes);
                DsToSetBitsIn = new DataSegment(Ds.StartAddress, Ds.Length, MemFromDevice);
                DsToSetBitsIn.UpdateData(Ds, BitMask);
            }

            FindOrCreateSection(Mem.Type, Mem.Section).Add(DsToSetBitsIn);
        } // ProcessDsWithBits


        /// <summary>
        /// Builds a mask with bits BitPosToStart..BitPosToStart+NumOfBits-1 set, with bit 0 as the
        /// LSB of byte 0. For example, (3, 4, 1) gives 0x78.
        /// </summary>
        static private byte[] CreateBitMask(int BitPosToStart, int NumOfBits, int NumOfBytes) {
            if(NumOfBits < 1) {
                throw new ArgumentOutOfRangeException(nameof(NumOfBits), "Cannot be zero or negative.");
            }

            // The field must fit inside NumOfBytes; for example, start 6 with 4 bits needs 2
            // bytes.
            if(BitPosToStart + NumOfBits > NumOfBytes * Constants.Bits_in_a_byte) {
                throw new ArgumentException("NumOfBytes two small to hold mask.", nameof(NumOfBits));
            }

            BitArray BaMask = new BitArray(NumOfBytes * Constants.Bits_in_a_byte, false);

            for(int Pos=BitPosToStart;Pos<(BitPosToStart + NumOfBits);Pos++) {
                BaMask[Pos] = true;
            }

            byte[] Res = new byte[NumOfBytes];
            BaMask.CopyTo(Res, 0);

            return Res;
        } // CreateBitMask


        /// <summary>
        /// Returns a reversed copy and leaves the input unchanged; for example, {1,2,3} gives
        /// {3,2,1}.
        /// </summary>
        static public byte[] ArrangeMsbLast(byte[] MsbFirstData) {
            if (MsbFirstData == null) {
                throw new ArgumentNullException (nameof(MsbFirstData));
            }

            byte[] Res = new byte[MsbFirstData.Length];

            for (int i = 0; i < MsbFirstData.Length; i++) {
                Res[i] = MsbFirstData[MsbFirstData.Length - 1 - i];
            }

            return Res;
        }

    } // Mem
} // ZenteVel.Memory
