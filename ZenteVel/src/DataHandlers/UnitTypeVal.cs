/*
 * Wraps a UnitType as a ValType.UnitType value, built either directly from the enum or from its
 * name as text. Equality and hashing use the enum value and the value type. IsValid is always
 * true, because unknown text is rejected in the constructor instead of being recorded.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class UnitTypeVal : Val, IEquatable<UnitTypeVal>
    {
        private UnitType _Value;
        private bool _IsValid = true;

        public UnitTypeVal(UnitType Value) : base()
        {
            _Value = Value;
        }

        public UnitTypeVal(string Value) : base()
        {
            // Matching is exact and case-sensitive over eight names: None, Temperature, Pressure,
            // Level, Voltage, Current, Length and Speed. "temperature", an empty string or null
            // all fall through to the ArgumentException at the end.
            if (Value == "None")
            {
                _Value = UnitType.None;
            }
            else if (Value == "Temperature")
            {
                _Value = UnitType.Temperature;
            }
            else if (Value == "Pressure")
            {
                _Value = UnitType.Pressure;
            }
            else if (Value == "Level")
            {
                _Value = UnitType.Level;
            }
            else if (Value == "Voltage")
            {
                _Value = UnitType.Voltage;
            }
            else if (Value == "Current")
            {
                _Value = UnitType.Current;
            }
            else if (Value == "Length")
            {
                _Value = UnitType.Length;
            }
            else if (Value == "Speed")
            {
                _Value = UnitType.Speed;
            }
            else
            {
                throw new ArgumentException("Value not recognized as a valid unit type.");
            }
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.UnitType;
            }
        }

        public override object ValueObj
        {
            get
            {
                // Returns the enum boxed, not its name.
                return _Value;
            }
        }

        public UnitType Value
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
            if (!(obj is UnitTypeVal))
                return base.Equals(obj);
            return Equals(obj as UnitTypeVal);
        }

        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            // The hash mixes the enum and the value type, the same fields that Equals compares.
            hashCode = hashCode * -1521134295 + _Value.GetHashCode();
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }

        public bool Equals(UnitTypeVal other)
        {
            return other != null &&
                   _Value == other._Value &&
                   ValueType == other.ValueType;
        }
    }
}
