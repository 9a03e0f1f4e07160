/*
 * Wraps a double as a ValType.Double value with value equality. Two instances are equal when their
 * numbers compare equal with ==, and the hash is built from the same number and the value type.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class DoubleVal : Val, IEquatable<DoubleVal>
    {
        private readonly double _value;

        public DoubleVal(double value) : base()
        {
            _value = value;
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.Double;
            }
        }

        public override object ValueObj
        {
            get
            {
                // The double comes back boxed, and ValConvert unboxes it with a direct (double)
                // cast for this value type.
                return _value;
            }
        }

        public double Value
        {
            get
            {
                return _value;
            }
        }

        #endregion Public Properties

        public override bool Equals(object obj)
        {
            if (!(obj is DoubleVal))
                return base.Equals(obj);
            return Equals(obj as DoubleVal);
        }

        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + _value.GetHashCode();
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }

        public bool Equals(DoubleVal other)
        {
            // The comparison is exact with ==, so the result of 0.1 + 0.2 and the literal 0.3 are
            // not equal, and NaN never equals NaN.
            return other != null &&
                   _value == other._value &&
                   ValueType == other.ValueType;
        }
    }
}
