using System;
using System.Collections.Generic;

using ZenteVel.ConfigSettings;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Value class for use with PGN data lists.
    /// </summary>
    public class ByteArrayVal : Val, IEquatable<ByteArrayVal>
    {
        /// <summary>
        /// Constructor for ByteArrayVal that initializes _Value.
        /// </summary>
        /// <param name="Value">Byte array representing the PGN Data.</param>
        public ByteArrayVal(byte[] Value)
            : base()
        {
            // The array is stored without copying, so changes to the caller's array are visible
            // through Value.
            _Value = Value;
        }

        /// <summary>
        /// Constructor for ByteArrayVal that initializes _Value and _IsValid.
        /// </summary>
        /// <param name="Value">Byte array representing the PGN Data.</param>
        /// <param name="IsValid">Result of validation that determines if the payload is valid or not.</param>
        public ByteArrayVal(byte[] Value, bool IsValid)
            : base()
        {
            _Value = Value;
            _IsValid = IsValid;
        }

        /// <summary>
        /// Read-Only member to obtain the ValType for comparison operations.
        /// </summary>
        public override ValType ValueType
        {
            get
            {
                return ValType.ByteArray;
            }
        }

        /// <summary>
        /// Read-Only member to obtain the object value for event handler processing.
        /// </summary>
        public override object ValueObj
        {
            get
            {
                return _Value;
            }
        }

        /// <summary>
        /// Read-Only member to obtain the referenced byte[].
        /// </summary>
        public byte[] Value
        {
            get
            {
                return _Value;
            }
        }

        /// <summary>
        /// Exposes an indication of whether or not this value is valid.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return _IsValid;
            }
        }

        private byte[] _Value;
        private bool _IsValid = true;

        /// <summary>
        /// Override of inherited object.Equals to provide equality comparisons for ByteArrayVal.
        /// </summary>
        /// <param name="obj">The right hand side of this == operation.</param>
        /// <returns>True if the two ByteArrayVal are equivalent (meaning each referenced variable is equal). False otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is ByteArrayVal))
                return base.Equals(obj);

            return this.Equals(obj as ByteArrayVal);
        }

        /// <summary>
        /// Override of inherited object.GetHashCode, based off the referenced variables for ByteArrayVal.
        /// </summary>
        /// <returns>An integer representative of each member variable in ByteArrayVal.</returns>
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            // The default comparer for byte[] hashes by reference, which matches the reference
            // equality used in Equals.
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<byte[]>.Default.GetHashCode(_Value);
            hashCode = hashCode * -1521134295 + this.ValueType.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Implementation of IEquatable, for more functional equality comparison.
        /// </summary>
        /// <param name="other">The right hand side of this.Equals(other) comparison.</param>
        /// <returns>True if this == other. False otherwise.</returns>
        public bool Equals (ByteArrayVal other)
        {
            if (other is null)
                return false;

            // Compares array references, not contents, so two arrays holding identical bytes are
            // not equal.
            if (!EqualityComparer<byte[]>.Default.Equals(Value, other.Value))
                return false;

            if (this.ValueType != other.ValueType)
                return false;

            return true;
        }
    }
}
