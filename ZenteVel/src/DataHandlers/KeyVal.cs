/*
 * Holds a list of key strings as a ValType.Key value and supports matching against another KeyVal.
 * Equals is a containment test through ListSearch.ContainsAll. EqualToAny and NotEqualToAny test
 * for overlap through ListSearch.ContainsAny.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    public class KeyVal : Val, IEquatable<KeyVal>, IValListSearch
    {
        private readonly List<string> _Value;
        private readonly bool _IsValid = true;

        public KeyVal(string Value) : base()
        {
            // A single key is wrapped in a one-element list so that every search works on a list.
            _Value = new List<string>() { Value };
        }

        public KeyVal(List<string> Value) : base()
        {
            // The caller's list is stored without copying, so later changes the caller makes to it
            // change this key set.
            _Value = Value;
        }

        public override ValType ValueType
        {
            get
            {
                return ValType.Key;
            }
        }

        public override object ValueObj
        {
            get
            {
                return _Value;
            }
        }

        public List<string> Value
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
        public override bool Equals(object obj)
        {
            if (!(obj is KeyVal))
                return base.Equals(obj);
            return Equals(obj as KeyVal);
        }

        public override int GetHashCode()
        {
            var hashCode = -1521134295;
            // Equals is a containment test through ListSearch, so the list is left out and keys
            // that compare equal always hash alike.
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }

        public bool Equals(KeyVal other)
        {
            if(other is null)
            {
                return false;
            }

            // This object's keys are passed first and the other object's keys second.
            return Utility.ListSearch.ContainsAll(this._Value, other.Value);
        }

        public bool EqualToAny(Val desiredItems)
        {
            // Anything that is not a KeyVal, including null, never matches, so NotEqualToAny
            // returns true for it.
            if (!(desiredItems is KeyVal compareList))
            {
                return false;
            }

            return Utility.ListSearch.ContainsAny(_Value, compareList.Value);
        }

        public bool NotEqualToAny(Val desiredItems)
        {
            return !(EqualToAny(desiredItems));
        }
    }
}
