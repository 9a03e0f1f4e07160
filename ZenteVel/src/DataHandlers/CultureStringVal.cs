/*
 * Wraps a piece of text with an optional language tag as a ValType.CultureString value. Equality
 * and hashing use only the text and the value type. Two instances that hold the same text under
 * different language tags therefore compare equal and share a hash code.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    public class CultureStringVal : Val, IEquatable<CultureStringVal>
    {
        private readonly string _Value;
        private readonly string _languageTag;

        /// <summary>
        /// Leaves the language tag null, so Culture returns null.
        /// </summary>
        public CultureStringVal(string Value) : base()
        {
            _Value = Value;
        }

        /// <summary>
        /// The languageTag argument is stored and returned by Culture.
        /// </summary>
        public CultureStringVal(string Value, string languageTag) : base()
        {
            _Value = Value;
            _languageTag = languageTag;
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.CultureString;
            }
        }

        public override object ValueObj
        {
            get
            {
                return _Value;
            }
        }

        public string Value
        {
            get
            {
                return _Value;
            }
        }

        public string Culture
        {
            get
            {
                return _languageTag;
            }
        }
        #endregion Public Properties

        public override string ToString()
        {
            // Returns the raw text without the language tag.
            return _Value;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a CultureStringVal, including null, is passed to Val's own
            // Equals.
            if (!(obj is CultureStringVal))
                return base.Equals(obj);
            return Equals(obj as CultureStringVal);
        }

        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            // The hash mixes the text and the value type but not the language tag, which matches
            // what Equals compares.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(_Value);
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }

        public bool Equals(CultureStringVal other)
        {
            return other != null &&
                   _Value == other._Value &&
                   ValueType == other.ValueType;
        }
    }
}
