using System;
using System.Collections.Generic;

namespace ZalnoRix.Main
{
    /// <summary>
    /// Walks a segment byte by byte against the data read back from the device, splitting it into
    /// alternating runs of bytes that differ and bytes that match.
    /// </summary>
    public class DsSearch
    {
        private DataSegment _Ds;
        private DataSegment _CurrentDsFromStore;
        private List<DataSegment> _DsStore;
        private bool _InFindMatchAddressMode;
        private Int64 _CurAddr;
        private Int32 _Iterations;

        public DsSearch(DataSegment DsToProcess, List<DataSegment> DsListFromDevice)
        {
            _Ds = DsToProcess;
            _DsStore = DsListFromDevice;
            _CurAddr = DsToProcess.StartAddress;

            // Start off by seeing if there is a match for the first byte
            _CurrentDsFromStore = DataSegment.GetFirstDsThatContainsAddress(_Ds.StartAddress, _DsStore);

            if (_CurrentDsFromStore == null)
            {
                // There was no match anywhere in the other list (Nothing on board)
                _InFindMatchAddressMode = false;
                return;
            }

            byte value;
            // The flag is set when the first byte matches; FindNext inverts it before each scan,
            // so the first run looks for a match and is a differing run.
            _CurrentDsFromStore.GetValue(_CurAddr, out value);

            byte otherValue;
            _Ds.GetValue(_CurAddr, out otherValue);

            if (value == otherValue)
                _InFindMatchAddressMode = true;
            else
                _InFindMatchAddressMode = false;
        }

        /// <summary>
        /// Get the mode.
        /// </summary>
        public bool InMatchMode
        {
            get
            {
                return _InFindMatchAddressMode;
            }
        }

        /// <summary>
        /// Get the number of calls.
        /// </summary>
        public Int32 NumOfCalls
        {
            get
            {
                return _Iterations;
            }
        }

        /// <summary>
        /// Call repeatadly, will return the next addr that is a match or different to other DS.
        /// </summary>
        /// <returns>Last address of this read/write. -1 = finished.</returns>
        public Int64 FindNext()
        {
            Func<byte, byte, bool> FlushCondition;
            // The mode flips each call, so successive runs alternate between differing and
            // matching bytes.
            _InFindMatchAddressMode = !_InFindMatchAddressMode;
            _Iterations++;

            if (_InFindMatchAddressMode)
                FlushCondition = delegate (byte Val1, byte Val2)
                {
                    if (Val1 == Val2)
                        return true;

                    return false;
                };
            else
                FlushCondition = delegate (byte Val1, byte Val2)
                {
                    if (Val1 != Val2)
                        return true;

                    return false;
                };



            while (true)
            {
                _CurAddr++;

                // Finished current ds
                if (_CurAddr > _Ds.LastAddr)
                {
                    _CurAddr = -1;
                    break;
                }

                // If whole ds is not in device then we need to find a new ds in the store
                if (_CurrentDsFromStore == null || _CurrentDsFromStore.ContainsAddress(_CurAddr) == false)
                {
                    _CurrentDsFromStore = DataSegment.GetFirstDsThatContainsAddress(_CurAddr, _DsStore);
                }

                // Found a ds to process
                if (_CurrentDsFromStore != null)
                {
                    byte val1, val2;
                    _Ds.GetValue(_CurAddr, out val1);
                    _CurrentDsFromStore.GetValue(_CurAddr, out val2);

                    if (FlushCondition(val1, val2))
                        break;
                }
                else if (_InFindMatchAddressMode == false)
                {
                    // No DS have been found for this address, and we where looking for a difference, so we stop at this address
                    break;
                }

            }

            // This is the first address of the next run, or -1 once the segment end is reached.
            return _CurAddr;
        }
    }

}
