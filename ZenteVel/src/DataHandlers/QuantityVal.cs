/*
 * Holds a number with a unit name as a ValType.PhysicalQuantity value. The number is stored in a
 * DoubleVal. UnitConverter translates it into other units for both GetValueAs and equality, so
 * quantities in different units can compare equal.
 */
using ZenteVel.Units;

namespace ZenteVel.DataHandlers
{
    public class QuantityVal : Val
    {
        private readonly DoubleVal _value;
        private readonly string _unit;

        public QuantityVal(double value, string unit) : base()
        {
            // A unit is required because conversion depends on it.
            if (string.IsNullOrEmpty(unit))
            {
                throw new System.ArgumentException("unit cannot be null or empty", nameof(unit));
            }

            _value = new DoubleVal(value);
            _unit = unit;
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.PhysicalQuantity;
            }
        }

        public override object ValueObj
        {
            get
            {
                // Returns the instance so callers can read both Value and Unit from it.
                return this;
            }
        }

        public double Value
        {
            get
            {
                return _value.Value;
            }
        }

        public string Unit
        {
            get
            {
                return _unit;
            }
        }

        #endregion Public Properties

        public override string ToString()
        {
            return _value.ToString() + " " + _unit;
        }

        public double GetValueAs(string unit)
        {
            // Converts from this quantity's stored unit to the requested unit and returns whatever
            // UnitConverter writes to its out parameter.
            UnitConverter.ConvertUnits(_value.Value, _unit, unit, out double result);
            return result;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is QuantityVal))
                return base.Equals(obj);
            return Equals(obj as QuantityVal);
        }

        public override int GetHashCode()
        {
            var hashCode = -1912271631;
            // The hash uses only the value type, because quantities equal after conversion
            // (same amount, different units) must hash alike.
            return hashCode * -1521134295 + ValueType.GetHashCode();
        }

        public bool Equals(QuantityVal other)
        {
            if (other != null)
            {
                // The other quantity is converted into this one's unit and then compared exactly
                // with ==. For example, an amount of 100 in a unit that converts to exactly 1 in
                // this unit is equal to this value of 1. A conversion that is off by any rounding
                // is not equal.
                double valueUnitOtherConverted = other.GetValueAs(_unit);
                return _value.Value == valueUnitOtherConverted;
            }
            else
            {
                return false;
            }
        }
    }
}
