using System;
using System.Collections.Generic;

using ZenteVel.ConfigSettings;

namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// Value class for use with lists of Actions.
    /// </summary>
    public class ActionsVal : Val, IEquatable<ActionsVal>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ActionsVal()
            : base()
        {
            _Value = new List<string>();
        }

        /// <summary>
        /// Constructor that takes a string and adds it to the Value list.
        /// </summary>
        /// <param name="Value"></param>
        public ActionsVal(string Value)
            : base()
        {
            _Value = new List<string>() { Value };
        }

        /// <summary>
        /// Constructor for ActionsVal that takes a list of strings.
        /// </summary>
        /// <param name="Value"></param>
        public ActionsVal(List<string> Value)
            : base()
        {
            // The caller's list is stored as-is, so later changes the caller makes to it show
            // through Value.
            _Value = Value;
        }

        private List<string> _Value;

        /// <summary>
        /// Override of inherited object.Equals, to provide equality comparisons for ActionVal.
        /// </summary>
        /// <param name="obj">The right hand side of this == operation.</param>
        /// <returns>True if the two ActionVal are equivalent (meaning each referenced variable is equal). False otherwise.</returns>
        public override bool Equals(object obj)
        {
            // Anything that is not an ActionsVal falls back to the base equality.
            if (!(obj is ActionsVal))
                return base.Equals(obj);

            return this.Equals(obj as ActionsVal);
        }

        /// <summary>
        /// Implementation of IEquatable, for more funcitonal equality comparison.
        /// </summary>
        /// <param name="other">The right hand side of this.Equals(other) comparison.</param>
        /// <returns>True if this == other. False otherwise.</returns>
        public bool Equals (ActionsVal other)
        {
            if (other is null)
                return false;

            // The default comparer for List<string> checks reference identity, so two separate
            // lists with equal contents are not equal.
            if (!EqualityComparer<List<string>>.Default.Equals(_Value, other._Value))
                return false;

            if (this.ValueType != other.ValueType)
                return false;

            return true;
        }

        /// <summary>
        /// Override of inherited object.GetHashCode, based off the referenced variables for ActionVal.
        /// </summary>
        /// <returns>An integer representative of each member variable in ActionVal.</returns>
        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            // The hash uses the list reference, which stays consistent with the reference-based
            // equality above.
            hashCode = hashCode * -1521134295 + System.Collections.Generic.EqualityComparer<System.Collections.Generic.List<string>>.Default.GetHashCode(_Value);
            hashCode = hashCode * -1521134295 + ValueType.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Read-Only member to obtain the ValType for comparison operations.
        /// </summary>
        public override ValType ValueType
        {
            get
            {
                return ValType.Actions;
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
        /// Read-Only member to obtain the referenced List of strings.
        /// </summary>
        public List<string> Value
        {
            get
            {
                return _Value;
            }
        }
    }
}
