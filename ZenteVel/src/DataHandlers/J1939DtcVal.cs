/*
 * Represents a diagnostic trouble code made of SPN, FMI and occurrence-count numbers, as a
 * ValType.J1939Dtc value. It is built either from three numbers, none of which may be negative, or
 * by unpacking a four-byte raw record. A raw record of any other length yields an invalid value
 * whose three numbers stay 0.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class J1939DtcVal : Val
    {
        private int _spn;
        private int _fmi;
        private int _oc;
        private bool _isValid = true;

        public J1939DtcVal(int spn, int fmi, int oc) : base()
        {
            if (spn < 0 )
            {
                throw new ArgumentOutOfRangeException("spn", "Cannot be negative.");
            }

            if (fmi < 0)
            {
                throw new ArgumentOutOfRangeException("fmi", "Cannot be negative.");
            }

            if (oc < 0)
            {
                throw new ArgumentOutOfRangeException("oc", "Cannot be negative.");
            }


            _spn = spn;
            _fmi = fmi;
            _oc = oc;
        }

        public J1939DtcVal(byte[] rawDtcData)
        {
            // Only four bytes can be unpacked. Any other length sets _isValid to false and leaves
            // all three numbers at 0.
            if(rawDtcData.Length == 4)
            {
                ConversionMethod4(rawDtcData);
            }
            else
            {
                _isValid = false;
            }

        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.J1939Dtc;
            }
        }

        public override bool IsValid
        {
            get
            {
                return _isValid;
            }
        }

        public override object ValueObj
        {
            get
            {
                return this;
            }
        }
        
        public int Spn
        {
            get
            {
                return _spn;
            }
        }

        public int Fmi
        {
            get
            {
                return _fmi;
            }
        }

        public int Oc
        {
            get
            {
                return _oc;
            }
        }

        #endregion Public Properties

        #region Conversion Methods
        private void ConversionMethod4(byte[] data)
        {
            // Worked example of the bit layout with bytes 0x64, 0x00, 0x23, 0x05. The SPN takes
            // the low two bytes plus the top three bits of the third byte: 100 + (0x20 << 11) =
            // 65636. The FMI is 0x23 & 0x1F = 3, and the OC is 5, taken from the low seven bits of
            // the fourth byte.
            _spn = data[0] + (data[1] << 8) + ((data[2] & 0b11100000) << 11);
            _fmi = data[2] & 0b0000_11111;
            _oc = data[3] & 0b0111_1111;
        } 
        #endregion Conversion Methods
    }
}
