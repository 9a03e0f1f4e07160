/*
 * Wraps an int as a Val with value equality: two separately created instances holding the same
 * number compare equal through ==, Equals and hash-based collections, because each path ends in
 * Equals(IntVal).
 */
using System;

namespace ZenteVel.DataHandlers
{
    using ValueType = DataHandlers.ValType;

    public class IntVal : Val, IEquatable<IntVal>
    {
        private int _Value;

        public IntVal(int Value)
        {
            _Value = Value;
        }

        public override ValueType ValueType => ValueType.Integer;

        public override object ValueObj => _Value;

        public int Value
        {
            get { return _Value; }
        }

        /// <summary>
        /// Both null gives true; a null right side reaches Equals(IntVal) and gives false.
        /// </summary>
        public static bool operator ==(IntVal object1, IntVal object2)
        {
            if (object1 is null)
            {
                return object2 is null;
            }

            return object1.Equals(object2);
        }

        public static bool operator !=(IntVal object1, IntVal object2)
        {
            if (object1 is null)
            {
                return !(object2 is null);
            }

            return !object1.Equals(object2);
        }

        public override bool Equals(object obj)
        {
            // The as cast turns any non-IntVal argument, such as a boxed int 5, into null, so the
            // result is false.
            return Equals(obj as IntVal);
        }

        public override int GetHashCode()
        {
            // Hashes the number and the type tag, the same fields Equals(IntVal) compares, so
            // equal instances share a hash.
            int hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + _Value.GetHashCode();
            hashCode = hashCode * -1521134295 + ValueType.GetHashCode();
            return hashCode;
        }

        public bool Equals(IntVal other)
        {
            return !(other is null) &&
                (_Value == other._Value) &&
                (ValueType == other.ValueType);
        }
    }
}
