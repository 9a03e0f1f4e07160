/*
 * Wraps a unit name as a ValType.Unit value. The string is stored as given, with no null or empty
 * check, and both ValueObj and Value return it.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class UnitVal : Val
    {
        private readonly string _unit;

        public UnitVal(string unit) : base()
        {
            _unit = unit;
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.Unit;
            }
        }

        public override object ValueObj
        {
            get
            {
                return _unit;
            }
        }

        public string Value
        {
            get
            {
                return _unit;
            }
        }

        #endregion Public Properties
    }
}
