using System;

using ZenteVel.ConfigSettings;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Value class for use with boolean types.
    /// </summary>
    public class BoolVal : Val, IEquatable<BoolVal>
    {
        /// <summary>
        /// Default constructor for BoolVal.
        /// </summary>
        /// <param name="Value"></param>
        public BoolVal(bool Value)
            : base()
        {
            _Value = Value;
        }

        private bool _Value;
        private bool _IsValid = true;

        /// <summary>
        /// Override of inherited object.Equals, to provide equality comparisons for BoolVal.
        /// </summary>
        /// <param name="obj">The right hand side of this == operation.</param>
        /// <returns>True if the two BoolVal are equivalent (meaning each referenced variable is equal). False otherwise.</returns>
        public override bool Equals(object obj)
        {
            if (!(obj is BoolVal))
                return base.Equals(obj);

            return this.Equals(obj as BoolVal);
        }

        /// <summary>
        /// Implementation of IEquatable, for more funcitonal equality comparison.
        /// </summary>
        /// <param name="other">The right hand side of this.Equals(other) comparison.</param>
        /// <returns>True if this == other. False otherwise.</returns>
        public bool Equals(BoolVal other)
        {
            if (other is null)
                return false;

            // Equality depends only on the stored bool, since the value type is the same for every
            // BoolVal.
            if (!(this._Value == other._Value))
                return false;

            if (!(this.ValueType == other.ValueType))
                return false;

            return true;
        }

        /// <summary>
        /// Override of inherited object.GetHashCode, based off the referenced variables for BoolVal.
        /// </summary>
        /// <returns>An integer representative of each member variable in BoolVal.</returns>
        public override int GetHashCode()
        {
            var hashCode = 106368045;
            hashCode = hashCode * -1521134295 + _Value.GetHashCode();
            hashCode = hashCode * -1521134295 + this.ValueType.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Read-Only member to obtain the ValType for comparison operations.
        /// </summary>
        public override ValType ValueType
        {
            get
            {
                return ValType.Boolean;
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
        /// Read-Only member to obtain the bool value of this object.
        /// </summary>
        public bool Value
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
    }
}
