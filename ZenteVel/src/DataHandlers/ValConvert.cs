/*
 * Converts Val instances to a double, an int, a byte array or an action list by switching on
 * ValueType and unboxing ValueObj. Any value type without a branch throws instead of returning a
 * default.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.DataHandlers
{
    public static class ValConvert
    {
        public static double ToDouble(Val Val)
        {
            if (Val.ValueType == ValType.Double)
            {
                return (double)Val.ValueObj;
            }
            else if (Val.ValueType == ValType.ByteArray)
            {
                // Byte arrays are turned into a number by Utility.Numbers.BytesToUInt, and the
                // result is widened to double.
                return Utility.Numbers.BytesToUInt((byte[])Val.ValueObj);
            }
            else if (Val.ValueType == ValType.Integer)
            {
                // Convert.ToInt32 reads the boxed integer, and the result widens to double
                // exactly.
                return Convert.ToInt32(Val.ValueObj);
            }
            else
            {
                throw new InvalidOperationException("Can't convert to a double.");
            }
        }

        public static int ToInt(Val Val)
        {
            if (Val.ValueType == ValType.Integer)
            {
                return (int)Val.ValueObj;
            }
            else if (Val.ValueType == ValType.ByteArray)
            {
                return (int)Utility.Numbers.BytesToUInt((byte[])Val.ValueObj);
            }
            else if (Val.ValueType == ValType.Double)
            {
                // Halves are rounded away from zero before conversion, so 2.5 becomes 3, -2.5
                // becomes -3 and 2.4 becomes 2. Convert.ToInt32 throws OverflowException when the
                // rounded number is outside the int range.
                return Convert.ToInt32(Math.Round((double)Val.ValueObj, 0, MidpointRounding.AwayFromZero));
            }
            else
            {
                throw new InvalidOperationException("Can't convert to a integer.");
            }
        }

        /// <summary>
        /// The this modifier makes this an extension method, so it can be called as
        /// val.ToByteArray(), unlike the other conversions here.
        /// </summary>
        public static byte[] ToByteArray(this Val Val)
        {
            if (Val.ValueType == ValType.ByteArray)
            {
                return (byte[])Val.ValueObj;
            }
            else if (Val.ValueType == ValType.Double)
            {
                // The double is rounded as in ToInt, narrowed to int, and then widened to long for
                // ConvertToByteArray.
                return Utility.General.ConvertToByteArray((long)(int)Math.Round((double)Val.ValueObj, 0, MidpointRounding.AwayFromZero));
            }
            else if (Val.ValueType == ValType.Integer)
            {
                return Utility.General.ConvertToByteArray((long)(int)Val.ValueObj);
            }
            else
            {
                throw new System.InvalidOperationException("Can't convert to a byte array.");
            }
        }

        public static List<string> ToActions(Val Val)
        {
            if (Val.ValueType != ValType.Actions)
            {
                // Throws InvalidCastException, while the other conversions throw
                // InvalidOperationException.
                throw new InvalidCastException("Val is not of type Action.");
            }

            return (List<string>)Val.ValueObj;
        }
    }
}
