using System;
using System.Collections.Generic;

namespace ZalnoRix.Main
{
    /// <summary>
    /// Basic segment of continuous memory that can contain any size of data.
    /// </summary>
    public class DataSegment : IComparable
    {
        /// <summary>
        /// Largest data length per segment for write transfers, chosen by MaxDataLength when the
        /// action is not Read.
        /// </summary>
        private const byte WRITE_DATA_LENGTH = 24;
        /// <summary>
        /// Largest data length per segment for read transfers; Compact also uses it as the merge
        /// limit.
        /// </summary>
        private const byte READ_DATA_LENGTH = 56;
        private Int64 _StartAddress;
        private int _NumOfBytes;
        private Byte[] _Bytes;
        /// <summary>
        /// New segments take part in write optimization unless this is turned off; RemoveDuplicates
        /// and CompressSegments pass such segments through untouched.
        /// </summary>
        private bool _WriteOpp = true;

        /// <summary>
        /// Basic segment of continuous memory that can contain any size of data.
        /// </summary>
        public DataSegment()
        {
        }

        /// <summary>
        /// Contructor to create a DataSegment that holds only a range, with no data.
        /// </summary>
        public DataSegment(Int64 StartAddress, Int32 Length) : this(StartAddress, Length, null)
        {
        }

        /// <summary>
        /// Contructor to create a DataSegment with data.
        /// </summary>
        /// <param name="StartAddress">Start Address.</param>
        /// <param name="Length">Length of array.</param>
        /// <param name="Bytes">Array of bytes to use for data.</param>
        public DataSegment(Int64 StartAddress, Int32 Length, params Byte[] Bytes)
        {
            if (StartAddress < 0)
                throw new ArgumentOutOfRangeException("StartAddress");
            if (Length < 0)
                throw new ArgumentOutOfRangeException("Length");
            // A null array is allowed, so a segment can hold only a range with no data; a shorter
            // array than Length is refused.
            if (Bytes != null && Bytes.Length < Length)
                throw new ArgumentOutOfRangeException("Bytes");

            this.StartAddress = StartAddress;
            this.Length = Length;
            this.Bytes = Bytes;
        }

        /// <summary>
        /// Start address of Segment.
        /// </summary>
        public Int64 StartAddress
        {
            get
            {
                return _StartAddress;
            }
            set
            {
                _StartAddress = value;
            }
        }

        /// <summary>
        /// Number of bytes in Segment.
        /// </summary>
        public Int32 Length
        {
            get
            {
                return _NumOfBytes;
            }
            set
            {
                _NumOfBytes = value;
            }
        }

        /// <summary>
        /// Array of bytes in Segment.
        /// </summary>
        public Byte[] Bytes
        {
            get
            {
                return _Bytes;
            }
            set
            {
                _Bytes = value;
            }
        }

        /// <summary>
        /// Wether to perform Write Command 'Smart Write' to optimize writes.
        /// </summary>
        public bool PerformWriteOptimization
        {
            get
            {
                return _WriteOpp;
            }
            set
            {
                _WriteOpp = value;
            }
        }

        /// <summary>
        /// The last address containted in this DataSegment.
        /// </summary>
        public Int64 LastAddr
        {
            get
            {
                // With Length 0 this is one below StartAddress, so an empty segment contains no
                // address. Example: start 100, length 24 gives 123.
                return _StartAddress + _NumOfBytes - 1;
            }
        }

        /// <summary>
        /// Will compare all attributes of DataSegment to determine if they are the same.
        /// </summary>
        /// <param name="DsToCompareWith">The object to compare with this instance.</param>
        /// <returns>True if they are equal, false otherwise.</returns>
        public bool IsEqual(DataSegment DsToCompareWith)
        {
            if (DsToCompareWith == null)
                return false;

            if (StartAddress != DsToCompareWith.StartAddress)
                return false;
            if (Length != DsToCompareWith.Length)
                return false;

            // Only the first Length bytes are compared; any bytes beyond Length in either array
            // are ignored.
            if (Bytes != null && DsToCompareWith.Bytes != null)
            {
                for (int i = 0; i < Length; i++)
                {
                    if (Bytes[i] != DsToCompareWith.Bytes[i])
                        return false;
                }
            }
            // See if one or other has a null, if there is null in only one then they are not equal
            else if (Bytes != null || DsToCompareWith.Bytes != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Update Data of a DataSegment with the data from another. A mask determines which bits should be updated.
        /// </summary>
        /// <param name="Ds">Segment to use for update.</param>
        /// <param name="Mask">Mask to use for update, 1's are updated from new data, 0's are not.</param>
        /// <returns>If the data was updated in the DataSegment.</returns>
        public bool UpdateData(DataSegment Ds, Byte[] Mask)
        {
            if (Ds == null)
                throw new ArgumentNullException("Ds");
            if (Ds.Length == 0)
                throw new ArgumentException("Passed in empty data segment.", "Ds");
            if (Mask == null)
                throw new ArgumentNullException("Mask");
            if (Mask.Length != Ds.Length)
                throw new ArgumentException("Mask has to be the same length as the data segment length.", "Mask");

            // The whole update range must lie inside this segment, otherwise nothing is changed
            // and false is returned.
            if (!ContainsAddress(Ds.StartAddress) || !ContainsAddress(Ds.LastAddr))
                return false;

            Int64 addr = Ds.StartAddress - _StartAddress;

            for (int i = 0; i < Ds.Length; i++)
            {
                // Keeps bits where the mask is 0 and takes bits from Ds where it is 1. Example:
                // old 0xF0, new 0x0F, mask 0x3C gives 0xCC.
                _Bytes[addr + i] = (byte)((_Bytes[addr + i] & ~Mask[i]) | (Ds.Bytes[i] & Mask[i]));
            }

            return true;
        }

        /// <summary>
        /// Get a Byte value that is contained in the DataSegment.
        /// </summary>
        /// <param name="Address">The Address to get the Byte from DataSegment from.</param>
        /// <param name="Val">The byte value.</param>
        /// <returns>False if the value was found, true if the address is not contained in this DataSegment.</returns>
        public bool GetValue(Int64 Address, out byte Val)
        {
            if (Address < 0)
                throw new ArgumentOutOfRangeException("Address");

            Val = 0;

            if (!ContainsAddress(Address))
                return true;

            Val = Bytes[Address - _StartAddress];
            return false;
        }

        /// <summary>
        /// Returns the inclusive range StartAddress..EndAddress, or null when either end lies
        /// outside this segment.
        /// </summary>
        public Byte[] GetBytes(Int64 StartAddress, Int64 EndAddress)
        {
            if (StartAddress < 0)
                throw new ArgumentOutOfRangeException("StartAddress");
            if (EndAddress < 0)
                throw new ArgumentOutOfRangeException("EndAddress");

            if (!ContainsAddress(StartAddress) || !ContainsAddress(EndAddress))
                return null;

            int length = (int)(EndAddress - StartAddress + 1);
            byte[] bytes = new byte[length];
            int beginAt = (int)(StartAddress - _StartAddress);

            Array.Copy(this.Bytes, beginAt, bytes, 0, length);

            return bytes;
        }

        /// <summary>
        /// Determines if the DataSegment contained the address.
        /// </summary>
        /// <param name="Address">Address to lookup.</param>
        /// <returns>True if an address passed in is contained inside this DataSegments range.</returns>
        public bool ContainsAddress(Int64 Address)
        {
            if (Address < 0)
                throw new ArgumentOutOfRangeException("Address");

            if (Address < _StartAddress)
                return false;

            // The range is inclusive of LastAddr, so start 100 with length 24 contains 100 through
            // 123.
            if (Address > _StartAddress + _NumOfBytes - 1)
                return false;

            return true;
        }

        /// <summary>
        /// Describes the DataSegment with its start address, length and bytes.
        /// </summary>
        public override string ToString()
        {
            string str = "DataSegment: " + _StartAddress.ToString() + ", " + _NumOfBytes.ToString() + ";  ";

            if (_Bytes == null)
            {
                str += "no bytes";
            }
            else
            {
                for (int i = 0; i < _NumOfBytes; i++)
                {
                    str = str + _Bytes[i].ToString() + ",";
                }
            }

            return str;
        }

        /// <summary>
        /// Segments are ordered by StartAddress only, so List.Sort puts them in address order;
        /// length and data play no part.
        /// </summary>
        public int CompareTo(Object Obj)
        {
            // A null object sorts before any segment.
            if (Obj == null)
                return 1;

            DataSegment SegToCompare = Obj as DataSegment;

            if (SegToCompare == null)
                throw new ArgumentException("Object is not a DataSegment", "Obj");

            return StartAddress.CompareTo(SegToCompare.StartAddress);
        }

        /// <summary>
        /// Will iterate through the list of DS's, returning the first DS that contains the passed in DS.
        /// Both Start address and Last Addr need to be contained.
        /// </summary>
        /// <param name="Ds">Segment to search for.</param>
        /// <param name="DsList">List of data segments to search.</param>
        /// <returns>The first DataSegment that contains passed DS. Null if none contain.</returns>
        public static DataSegment GetFirstDsThatContainsDs(DataSegment Ds, List<DataSegment> DsList)
        {
            if (Ds == null)
                throw new ArgumentNullException("Ds");
            if (DsList == null)
                throw new ArgumentNullException("DsList");

            foreach (DataSegment Entry in DsList)
            {
                if (Entry.ContainsAddress(Ds.StartAddress) && Entry.ContainsAddress(Ds.LastAddr))
                {
                    return Entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Will iterate through the list of DS's, returning the first DS that contains the passed in address.
        /// </summary>
        /// <param name="Address">Address to search for.</param>
        /// <param name="DsList">List of data segments to search.</param>
        /// <returns>The first DataSegment that contains address, null if none contain.</returns>
        public static DataSegment GetFirstDsThatContainsAddress(Int64 Address, List<DataSegment> DsList)
        {
            if (Address < 0)
                throw new ArgumentOutOfRangeException("Address");

            if (DsList == null)
                throw new ArgumentNullException("DsList");

            foreach (DataSegment Entry in DsList)
            {
                if (Entry.ContainsAddress(Address))
                {
                    return Entry;
                }
            }

            return null;
        }

        /// <summary>
        /// Will iterate through the list of DS's looking fo r a DS that has a given start address.
        /// </summary>
        /// <param name="StartAddress">Start address of DS to search for.</param>
        /// <param name="DsList">List of data segments to search.</param>
        /// <returns>The first DataSegment that it finds, null if none found.</returns>
        public static DataSegment GetFirstDsWithSameStartAddress(Int64 StartAddress, List<DataSegment> DsList)
        {
            if (StartAddress < 0)
                throw new ArgumentOutOfRangeException("StartAddress");

            if (DsList == null)
                throw new ArgumentNullException("DsList");

            foreach (DataSegment Entry in DsList)
            {
                if (Entry.StartAddress == StartAddress)
                {
                    return Entry;
                }
            }

            return null;
        }

        /// <summary>
        /// From a List of Data Segments, get a continuious array of bytes.
        /// </summary>
        /// <param name="DsList">List of Data Segments to find data in.</param>
        /// <param name="Address">Address to get bytes for.</param>
        /// <param name="NumOfBytes">Number of bytes to get after this address.</param>
        /// <returns>Continious array of bytes, null of not found.</returns>
        public static Byte[] GetBytes(List<DataSegment> DsList, Int64 Address, Int32 NumOfBytes)
        {
            if (Address < 0)
                throw new ArgumentOutOfRangeException("Address");
            if (NumOfBytes < 1)
                throw new ArgumentOutOfRangeException("NumOfBytes");
            if (DsList == null)
                throw new ArgumentNullException("DsList");

            byte[] Ret = new byte[NumOfBytes];
            Byte[] tmp;
            int Found = -1;
            int offsetInSegment;
            bool Fulfilled = false;
            int numToReturn;

            // Find the DataSegment which contains the required address
            foreach (DataSegment Entry in DsList)
            {
                // The loop does not stop at a match, so when segments overlap the last one in the
                // list that holds the address wins.
                if (Entry.StartAddress <= Address && Entry.StartAddress + Entry.Length > Address)
                {
                    Found = DsList.IndexOf(Entry);
                }
            }

            if (Found < 0)
                return null;

            // Check if only data we need in in found DS
            // Found = Entry we found
            offsetInSegment = Convert.ToInt32(Address - DsList[Found].StartAddress);

            // Example: segment at 100 with length 24, request 10 bytes from 110: offset 10 leaves
            // 14, which is enough.
            if ((DsList[Found].Length - offsetInSegment) >= NumOfBytes)
                Fulfilled = true;

            if (Fulfilled)
                numToReturn = NumOfBytes;
            else
                numToReturn = DsList[Found].Length - offsetInSegment;

            for (int i = 0; i < numToReturn; i++)
            {
                Ret[i] = DsList[Found].Bytes[i + offsetInSegment];
            }

            if (Fulfilled)
                return Ret;

            // Get all the other data recursivley, could be in multiple ds's
            tmp = GetBytes(DsList, DsList[Found].StartAddress + DsList[Found].Length, NumOfBytes - (DsList[Found].Length - offsetInSegment));

            if (tmp == null)
                return null;

            for (int i = 0; i < tmp.Length; i++)
            {
                Ret[i + numToReturn] = tmp[i];
            }

            // We have found all the data we need, even though it was in multiple DS's
            return Ret;
        }

        /// <summary>
        /// Will automatically create a write DataSegment optimized for sending to device.
        /// The max DataSegment length depends on the transfer type.
        /// Write 24 Bytes, Read 56 Bytes.
        /// Will fix different length and contiguous segments.
        /// </summary>
        /// <param name="Ds">DataSegment to clean up.</param>
        /// <param name="RwAction">Determines the max DataSegment length to produce.</param>
        public static void Cleanup(ref List<DataSegment> Ds, DataAction RwAction)
        {
            Cleanup(ref Ds, MaxDataLength(RwAction));
        }

        /// <summary>
        /// Will automatically create a write DataSegment optimized for sending to device.
        /// MaxDataLength sets the max length to MaxDataLength and if it is 0 will use the max Data length of 24.
        /// Fixes Different length and contiguous segments. (Keeps the order of the original List).
        /// </summary>
        /// <param name="DsList">DataSegment to clean up.</param>
        /// <param name="MaxPacketLength">Max data length for each new datasegment that is created.</param>
        public static void Cleanup(ref List<DataSegment> DsList, Byte MaxPacketLength)
        {
            if (DsList == null)
                throw new ArgumentNullException("DsList");
            // A zero length would make BreakSegments divide by zero.
            if (MaxPacketLength < 1)
                throw new ArgumentOutOfRangeException("MaxPacketLength");

            // Order matters: splitting first keeps every piece within the limit, sorting puts
            // pieces in address order, and compressing then can merge only neighbours that touch.
            BreakSegments(ref DsList, MaxPacketLength);
            DsList.Sort();
            CompressSegments(ref DsList, MaxPacketLength);
        }

        /// <summary>
        /// Will compact the list of DataSegments.
        /// Will ignore the compacting of read DataSegments, just for write DataSegments.
        /// To see what the optimal write segment will be call MaximizeSegmentToLength
        /// </summary>
        /// <param name="DsList">List of DataSegments to compact.</param>
        public static void Compact(ref List<DataSegment> DsList)
        {
            if (DsList == null)
                throw new ArgumentNullException("DsList");

            List<DataSegment> NewDs = new List<DataSegment>();
            DataSegment Ds = null;

            foreach (DataSegment Entry in DsList)
            {
                if (Ds == null)
                {
                    Ds = Entry;
                }
                else
                {
                    // Growth needed to reach the end of Entry. Example: Ds at 0 with length 10 and
                    // Entry at 20 with length 5 gives 15, so Ds becomes 25 long and the gap 10..19
                    // is covered as well.
                    int diff = Math.Max(0, (int)(Entry.StartAddress - Ds.StartAddress) - Ds.Length + Entry.Length);
                    // Merging is capped at the read length, so a merged segment never goes past 56
                    // bytes.
                    int LengthFree = READ_DATA_LENGTH - Ds.Length;

                    if (diff <= LengthFree)
                    {
                        // Only Length grows; Bytes is not extended, so merged segments describe an
                        // address range rather than data.
                        Ds.Length = Ds.Length + diff;
                    }
                    else
                    {
                        NewDs.Add(Ds);
                        Ds = Entry;
                    }
                }
            }

            // With an empty input nothing is added, so the result is empty.
            if (Ds != null)
                NewDs.Add(Ds);
            DsList = NewDs;
        }

        /// <summary>
        /// Remove duplicates in a list of data segments.
        /// Will split up the found ds's into more ds's to use for the return list.
        /// </summary>
        /// <param name="DsList">The main list of data segments, will be updated with the duplicates removed.</param>
        /// <param name="CompareDs">List of data segments to compare to.</param>
        public static void RemoveDuplicates(ref List<DataSegment> DsList, List<DataSegment> CompareDs)
        {
            if (DsList == null)
                throw new ArgumentNullException("DsList");
            if (CompareDs == null)
                throw new ArgumentNullException("CompareDs");

            List<DataSegment> RetVal = new List<DataSegment>();

            foreach (DataSegment Ds in DsList)
            {
                Int64 NexAddr = Ds.StartAddress;

                // Segments with optimization off are kept whole, even if the device already holds
                // the same bytes.
                if (!Ds._WriteOpp)
                {
                    RetVal.Add(Ds);
                    continue;
                }

                DsSearch SearchFunc = new DsSearch(Ds, CompareDs);
                do
                {
                    // FindNext returns the first address of the next run, so the run just passed
                    // ends one before it; -1 means the run reaches the end of the segment.
                    Int64 lastAddr = SearchFunc.FindNext() - 1;

                    if (lastAddr < 0)
                        lastAddr = Ds.LastAddr;

                    // The whole ds was handled in one call, only keep it if it differs from the on device data.
                    if (lastAddr == Ds.LastAddr && SearchFunc.NumOfCalls == 1)
                    {
                        if (SearchFunc.InMatchMode)
                        {
                            RetVal.Add(Ds);
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }

                    // After FindNext the mode tells which kind the finished run was: set means the
                    // run differed from the device and must be written.
                    if (SearchFunc.InMatchMode)
                    {
                        DataSegment NewDs = new DataSegment(NexAddr, (int)((lastAddr - NexAddr) + 1), Ds.GetBytes(NexAddr, lastAddr));
                        RetVal.Add(NewDs);
                    }

                    NexAddr = lastAddr + 1;

                } while (NexAddr <= Ds.LastAddr);
            }

            DsList = RetVal;
        }

        /// <summary>
        /// Add a range of data segments to the list of data segments.
        /// </summary>
        /// <param name="DsToAddList">The list of DataSegments to add.</param>
        /// <param name="ListToAddTo">The list to add the DataSegments to.</param>
        public static void AddRange(List<DataSegment> DsToAddList, List<DataSegment> ListToAddTo)
        {
            if (DsToAddList == null)
                return;
            if (ListToAddTo == null)
                throw new ArgumentNullException("ListToAddTo");

            foreach (DataSegment Ds in DsToAddList)
            {
                Add(Ds, ListToAddTo);
            }
        }

        /// <summary>
        /// Add a DataSegment to a list of DataSegments, but only if it is not a duplicate of an existing.
        /// Duplicates are compared using StartAddress and Length. If there is another Start Address but the same length
        /// (End address is different) it will be considered as a new DataSegment and added.
        /// </summary>
        /// <param name="DsToAdd">DataSegment to try add.</param>
        /// <param name="ListToAddTo">List to try add DataSegment to.</param>
        public static void Add(DataSegment DsToAdd, List<DataSegment> ListToAddTo)
        {
            if (DsToAdd == null)
                return;
            if (ListToAddTo == null)
                throw new ArgumentNullException("ListToAddTo");
            // Only exact StartAddress and Length matches count; overlapping segments are still
            // added.
            if (IsDuplicate(DsToAdd, ListToAddTo) == true)
                return;

            ListToAddTo.Add(DsToAdd);
        }

        /// <summary>
        /// Create a List of DataSegments with a Starting Address of 0.
        /// </summary>
        /// <param name="Data">Data to create datasegments out of.</param>
        /// <returns>Returns set of data segments without performing 'smart write'.</returns>
        public static List<DataSegment> Create(Byte[] Data)
        {
            if (Data == null)
                throw new ArgumentNullException("Data");
            if (Data.Length < 1)
                throw new ArgumentOutOfRangeException("Data", "The data cannot be empty.");

            // The given array is used as the segment data directly, not copied.
            return (new List<DataSegment>() { new DataSegment(0, Data.Length, Data) });
        }

        /// <summary>
        /// Returns the max length of a packet to generate in a DS.
        /// </summary>
        /// <param name="Rw">Read or write.</param>
        /// <returns>The max length specific to the Read or write operation.</returns>
        private static byte MaxDataLength(DataAction Rw)
        {
            if (Rw == DataAction.Read)
                return READ_DATA_LENGTH;
            else
                return WRITE_DATA_LENGTH;
        }

        /// <summary>
        /// Compare the start address and length to see if it is a duplicate.
        /// </summary>
        /// <param name="DsToAdd">DataSegment to check if it is a duplicate.</param>
        /// <param name="ListToAddTo">List of DataSegments to use for comparison.</param>
        /// <returns>If the DS is a duplicate in the list passed in.</returns>
        private static bool IsDuplicate(DataSegment DsToAdd, List<DataSegment> ListToAddTo)
        {
            foreach (DataSegment Entry in ListToAddTo)
            {
                if (DsToAdd.StartAddress == Entry.StartAddress && DsToAdd.Length == Entry.Length)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Will break up a list of DataSegments that exceed the MaxLength. The new segments will be appended to the passed data.
        /// </summary>
        /// <param name="data">List of Datasegments to break up.</param>
        /// <param name="MaxLength">Max data length in a DataSegment.</param>
        private static void BreakSegments(ref List<DataSegment> data, Byte MaxLength)
        {
            DataSegment tempDs;
            Byte RemainByteLength;
            Int32 NumOfSegments;
            List<DataSegment> tempList = new List<DataSegment>();

            foreach (DataSegment dsEntry in data)
            {
                if (dsEntry.Length > MaxLength)
                {
                    // Reused data Ds
                    NumOfSegments = Convert.ToInt32(Math.Ceiling(Convert.ToDouble(dsEntry.Length) / MaxLength));
                    // Example: length 50 with maximum 24 gives 3 pieces of 24, 24 and 2; a
                    // remainder of 0 means the last piece is full.
                    RemainByteLength = Convert.ToByte(dsEntry.Length % MaxLength);
                    // Keeps the original data while the entry itself is cut down to the first
                    // piece.
                    tempDs = new DataSegment(0, dsEntry.Length, dsEntry.Bytes);
                    dsEntry.Length = MaxLength;
                    dsEntry.Bytes = null;

                    CopyDataSegmentsBuffers(tempDs, 0, dsEntry, 0, MaxLength);

                    for (int i = 1; i < NumOfSegments; i++)
                    {
                        DataSegment newDs = new DataSegment();
                        newDs.PerformWriteOptimization = dsEntry.PerformWriteOptimization;
                        newDs.StartAddress = dsEntry.StartAddress + (i * MaxLength);

                        if ((i == (NumOfSegments - 1)) && (RemainByteLength != 0))
                            newDs.Length = RemainByteLength;
                        else
                            newDs.Length = MaxLength;

                        CopyDataSegmentsBuffers(tempDs, i * MaxLength, newDs, 0, newDs.Length);

                        tempList.Add(newDs);
                    }
                }

            }

            // New pieces go at the end of the list, which is why Cleanup sorts afterwards.
            data.AddRange(tempList);

        }

        /// <summary>
        /// Will take a list of data segments and Compress contiguous segments together. Does keep the order of the list.
        /// </summary>
        /// <param name="data">List of DataSegments to compress.</param>
        /// <param name="MaxLength">Max length of data in a DataSegment.</param>
        private static void CompressSegments(ref List<DataSegment> data, Byte MaxLength)
        {
            DataSegment dsCheck = new DataSegment();
            List<DataSegment> NewDataSegments = new List<DataSegment>();

            foreach (DataSegment Entry in data)
            {
                // Skip smart writes
                if (Entry.PerformWriteOptimization == false)
                {
                    NewDataSegments.Add(Entry);
                    continue;
                }

                // Start new DataSegment
                if (dsCheck.Length == 0)
                {
                    if (Entry.Length < MaxLength)
                    {
                        CopyDataSegmentsBuffers(Entry, 0, dsCheck, 0, Entry.Length);
                        dsCheck.StartAddress = Entry.StartAddress;
                        dsCheck.Length = Entry.Length;
                    }
                    else
                    {
                        NewDataSegments.Add(Entry);
                    }
                }
                else if (dsCheck.StartAddress + dsCheck.Length == Entry.StartAddress)
                {

                    // Room left in the pending segment. Example: maximum 24 with 20 held leaves 4.
                    Byte DsCheckCanSpare = Convert.ToByte(MaxLength - dsCheck.Length);

                    if (DsCheckCanSpare >= Entry.Length)
                    {
                        CopyDataSegmentsBuffers(Entry, 0, dsCheck, dsCheck.Length, Entry.Length);
                        dsCheck.Length = Convert.ToByte(dsCheck.Length + Entry.Length);
                    }
                    else
                    {
                        // Fills the pending segment to the maximum, emits it, and carries the rest
                        // of Entry on as the new pending segment.
                        CopyDataSegmentsBuffers(Entry, 0, dsCheck, dsCheck.Length, DsCheckCanSpare);
                        dsCheck.Length = MaxLength;
                        NewDataSegments.Add(dsCheck);

                        dsCheck = new DataSegment(Entry.StartAddress + DsCheckCanSpare, Entry.Length - DsCheckCanSpare, null);
                        CopyDataSegmentsBuffers(Entry, DsCheckCanSpare, dsCheck, 0, Entry.Length - DsCheckCanSpare);
                    }
                }
                else
                {
                    // Entry does not touch the pending segment, so the pending one is finished as
                    // it stands.
                    NewDataSegments.Add(dsCheck);

                    if (Entry.Length == MaxLength)
                    {
                        NewDataSegments.Add(Entry);
                        dsCheck = new DataSegment();
                    }
                    else
                    {
                        dsCheck = new DataSegment(Entry.StartAddress, Entry.Length, null);
                        CopyDataSegmentsBuffers(Entry, 0, dsCheck, 0, Entry.Length);
                    }
                }
            }

            // Emits the last pending segment, if there is one.
            if (dsCheck.Length != 0)
                NewDataSegments.Add(dsCheck);

            // Send back the newly processed list of DS's
            data = NewDataSegments;
        }

        private static void CopyDataSegmentsBuffers(DataSegment Source, Int32 SrcStartPos, DataSegment Destination, Int32 DesStartPos, Int32 Length)
        {
            // A source without data leaves the destination as it is, so data-less segments stay
            // data-less.
            if (Source.Bytes == null)
                return;

            if (Destination.Bytes == null)
            {
                // The destination array is created or grown to fit the copy; an existing array is
                // never shrunk.
                Destination.Bytes = new Byte[Length + DesStartPos];
            }
            else if (Destination.Bytes.Length < (Length + DesStartPos))
            {
                Byte[] tmp = new Byte[Length + DesStartPos];
                System.Array.Copy(Destination.Bytes, tmp, Destination.Bytes.Length);
                Destination.Bytes = tmp;
            }

            System.Array.Copy(Source.Bytes, SrcStartPos, Destination.Bytes, DesStartPos, Length);
        }
    }

    /// <summary>
    /// Read or write Access.
    /// </summary>
    public enum DataAction
    {
        Read = 0,   /// Read through USB.
        Write = 1   /// Write through USB.
    }
}
