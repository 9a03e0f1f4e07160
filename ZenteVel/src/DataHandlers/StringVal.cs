/*
 * Wraps a string as a Val with value equality on the text and the type tag; having no operators of
 * its own, == between StringVal references uses Val's operator, which reaches this Equals
 * override.
 */
using System;

namespace ZenteVel.DataHandlers
{
    using ValueType = DataHandlers.ValType;

    public class StringVal : Val, IEquatable<StringVal>
    {
        private readonly string _value;

        public StringVal(string value)
        {
            _value = value;
        }
        public override ValueType ValueType => ValueType.String;

        public override object ValueObj => _value;

        public string Value
        {
            get
            {
                return _value;
            }
        }        

        public override int GetHashCode()
        {
            return HashCode.Combine(_value, ValueType);
        }

        public override bool Equals(object obj)
        {
            // Any non-StringVal falls through to Val's reference check, which is false here
            // because obj cannot be this instance.
            if (obj is StringVal value)
            {
                return Equals(value);
            }

            return base.Equals(obj);
        }

        public bool Equals(StringVal other)
        {
            return !(other is null)
                && Value == other.Value
                && ValueType == other.ValueType;
        }
    }
}
