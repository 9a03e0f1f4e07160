/*
 * Wraps a DateTime as a ValType.DateTime value. It adds no equality of its own, so comparison is
 * left to Val.
 */
using System;

namespace ZenteVel.DataHandlers
{
    public class DateTimeVal : Val
    {
        private readonly DateTime _dateTime;

        public DateTimeVal(DateTime dateTime) : base()
        {
            _dateTime = dateTime;
        }

        #region Public Properties

        public override ValType ValueType
        {
            get
            {
                return ValType.DateTime;
            }
        }

        public override object ValueObj
        {
            get
            {
                // The DateTime comes back boxed, so callers must unbox it to DateTime, or read
                // Value to get it typed.
                return _dateTime;
            }
        }

        public DateTime Value
        {
            get
            {
                return _dateTime;
            }
        }

        #endregion Public Properties
    }
}
