/*
 * Read-only pairing of one data segment with the memory type and section number it was stored
 * under. The Mem indexer creates one on each lookup from the matching section.
 */
using System;

using ZalnoRix.Main;

namespace ZenteVel.Memory {
    public class MemSegment {
        private EMemType _Type;
        private int _Section;
        private DataSegment _Ds;

        public MemSegment(EMemType Type, int Section, DataSegment Data) {
            _Type = Type;
            _Section = Section;
            _Ds = Data;
        }

        public EMemType Type {
            get {return _Type;}
        }

        public int Section {
            get { return _Section; }
        }

        public DataSegment Data {
            get { return _Ds; }
        }
    }
}
