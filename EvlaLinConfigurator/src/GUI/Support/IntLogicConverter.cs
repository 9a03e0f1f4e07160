/*
 * Compares a bound int with CompareTo using the operator chosen in Op and returns the result as a
 * bool; it converts in one direction only.
 */
using System;
using System.Windows.Data;

namespace EvlaLinConfigurator.GUI.Support
{
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntLogicConverter : IValueConverter
    {
        public enum LogicOp
        {
            LessThan,
            Equal,
            GreaterThan
        }

        /// <summary>
        /// When neither is set, Op is LessThan and CompareTo is 0, so the converter tests for
        /// negative values.
        /// </summary>
        public LogicOp Op { get; set; }
        public int CompareTo { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing throws unless the value is exactly an int; a long or a string fails.
            int valToCompare = (int)value;

            switch (this.Op)
            {
                case (LogicOp.LessThan):
                    // With Op LessThan and CompareTo 5, the value 4 gives true and the value 5
                    // gives false.
                    if (valToCompare < CompareTo)
                    {
                        return true;
                    }
                    break;

                case (LogicOp.Equal):
                    if (valToCompare == CompareTo)
                    {
                        return true;
                    }
                    break;

                case (LogicOp.GreaterThan):
                    if (valToCompare > CompareTo)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
