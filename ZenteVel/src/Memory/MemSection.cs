/*
 * Holds the data segments stored under one memory type and section number, and lets Mem add to,
 * search, prune and tidy them through DataSegment's static helpers. The behaviour depends on the
 * type: Mem matches by address range, Keyval by start address, and other types are mostly left
 * untouched.
 */
using System;
using System.Collections.Generic;

using ZalnoRix.Main;
using System.Linq;

namespace ZenteVel.Memory {
    public class MemSection {
        private EMemType _Type;
        private int _Section;

        private List<DataSegment> _Data = new List<DataSegment>();

        public MemSection(EMemType Type, int Section) {
            // Zero is accepted. Only negative section numbers are rejected.
            if (Section < 0) {
                throw new ArgumentOutOfRangeException(nameof(Section));
            }

            _Type = Type;
            _Section = Section;
        }

        public EMemType MemoryType {
            get {return _Type;}
        }

        public int MemorySection {
            get { return _Section; }
        }

        public List<DataSegment> Data {
            get { return _Data; }
        }

        public void Add(DataSegment Ds) {
            DataSegment.Add(Ds, _Data);
        }

        public void AddRange(List<DataSegment> DsList) {
            DataSegment.AddRange(DsList, _Data);
        }

        /// <summary>
        /// Returns null for types other than Mem and Keyval. Mem.UpdateMemToWrite then adds the
        /// segment as new instead of updating an existing one.
        /// </summary>
        public DataSegment GetContainingDs(DataSegment Ds) {
            if(Ds == null) {
                throw new ArgumentNullException(nameof(Ds));
            }

            if(_Type == EMemType.Mem) {
                return DataSegment.GetFirstDsThatContainsDs(Ds, _Data);
            }
            else if(_Type == EMemType.Keyval) {
                return DataSegment.GetFirstDsWithSameStartAddress(Ds.StartAddress, _Data);
            }

            return null;
        }

        public void RemoveDuplicates(List<DataSegment> DsListReadFromMem) {
            // TestCmd sections return before the null check, so they are never compared against
            // read data.
            if(_Type == EMemType.TestCmd) {
                return;
            }

            if(DsListReadFromMem == null) {
                throw new ArgumentNullException(nameof(DsListReadFromMem));
            }

            switch (_Type) {
                case EMemType.Mem:
                    DataSegment.RemoveDuplicates(ref _Data, DsListReadFromMem);
                    break;
                case EMemType.Keyval:
                    var DsToKeep = new List<DataSegment>();

                    foreach (DataSegment ds in _Data) {
                        DataSegment DsMemExisting = null;
                        // Only the first read segment with the same start address is compared. If
                        // there is none, null is passed to IsEqual.
                        var v = DsListReadFromMem.Where(it => it.StartAddress == ds.StartAddress);
                        if (v.Any()) {
                            DsMemExisting = v.First();
                        }

                        if (!(ds.IsEqual(DsMemExisting))) {
                            DsToKeep.Add(ds);
                        }
                    }

                    // _Data is replaced by a new list here, and Format may replace it too, so a
                    // list fetched earlier through Data can stop reflecting this section.
                    _Data = DsToKeep;
                    break;
            }
        } // RemoveDuplicates

        public void Format(bool IsRead) {
            if (_Type == EMemType.Mem && _Data != null) {
                var DsList = _Data;

                DataSegment.Cleanup(ref DsList, IsRead ? DataAction.Read : DataAction.Write);

                if (IsRead) {
                    DataSegment.Compact(ref DsList);
                }

                _Data = DsList;
            } // if
        } // Format
    } // MemSection
} // ZenteVel.Memory
