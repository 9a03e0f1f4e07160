/*
 * Pairs a list item key with optional raw data bytes and two flags, and compares or converts that
 * data for the list encoders.
 */
using System;
using System.Collections.Generic;
using ZenteVel.Utility;

namespace ZenteVel.ConfigSettings.Settings.List
{
    public class ListPair
    {
        private byte[] _Data;
        public ListPair(String Key, byte[] Data, bool Exclusive, bool Loner)
        {
            this.Key = Key;
            _Data = Data;
            this.Exclusive = Exclusive;
            this.Loner = Loner;

        }

        public String Key { get; private set; }

        public bool Exclusive { get; private set; }

        public bool Loner { get; private set; }

        /// <summary>
        /// Type2List selects the data-less items when the received bitmap is all zero.
        /// </summary>
        public bool HasData
        {
            get { return _Data != null; }
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes it changes this pair.
        /// </summary>
        public Byte[] GetData()
        {
            return _Data;
        }

        public int GetDataAsInt()
        {
            // Returns -1 when there is no data; otherwise the bytes are converted by
            // Numbers.ConvertByteArrToInt.
            int returnvalue = -1;
            if (_Data != null)
                returnvalue = Numbers.ConvertByteArrToInt(_Data);
            return returnvalue;
        }

        public bool IsDataEqual(byte[] DComp)
        {

            // Compares byte by byte. Two nulls count as equal, null against non-null as unequal,
            // and arrays of different length as unequal. Example: data {3} matches {3} but not
            // {3,0}.
            bool returnvalue = true;
            if (_Data != null)
            {
                if (DComp == null)
                    returnvalue = false;
                else if (DComp.Length != _Data.Length)
                    returnvalue = false;
                else
                {
                    for (int i = 0; i < DComp.Length; i++)
                    {
                        if (DComp[i] != _Data[i])
                        {
                            returnvalue = false;
                            break;
                        }
                    }
                }
            }
            else if (DComp != null)
                returnvalue = false;
            return returnvalue;
        }
    }
}
