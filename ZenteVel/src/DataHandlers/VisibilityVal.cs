/*
 * Wraps a Visibility setting as a ValType.Visibility value with value equality. Two instances are
 * equal when they hold the same Visibility, and the hash is built from that setting and the value
 * type. IsValid is always true.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class VisibilityVal : Val, IEquatable<VisibilityVal>
    {
        private Visibility _Value;
        private bool _IsValid = true;

        public VisibilityVal(Visibility Value) : base()
        {
            _Value = Value;
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.Visibility;
            }
        }

        public override object ValueObj
        {
            get
            {
                // Returns the enum boxed. Read Value to get it typed.
                return _Value;
            }
        }

        public Visibility Value
        {
            get
            {
                return _Value;
            }
        }

        public override bool IsValid
        {
            get
            {
                return _IsValid;
            }
        }

        #endregion Public Properties

        public override bool Equals(object obj)
        {
            // Anything that is not a VisibilityVal, including null, is passed to Val's own Equals.
            if (!(obj is VisibilityVal))
                return base.Equals(obj);
            return Equals(obj as VisibilityVal);
        }

        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            hashCode = hashCode * -1521134295 + _Value.GetHashCode();
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }

        public bool Equals(VisibilityVal other)
        {
            return other != null &&
                   _Value == other._Value &&
                   ValueType == other.ValueType;
        }
    }
}
