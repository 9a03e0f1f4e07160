/*
 * Binding converter from bool to Visibility: true gives Visible, and false gives the settable
 * FalseType, which defaults to Collapsed.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvlaLinConfigurator.GUI.Support
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class ControlVisibilityConverter : IValueConverter
    {
        public Visibility FalseType { get; set; }

        public ControlVisibilityConverter()
        {
            FalseType = Visibility.Collapsed;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws for null or any non-bool value, so the binding source must be a
            // bool.
            if (!(bool)value)
            {
                return FalseType;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any Visibility other than Visible converts back to false, including a FalseType of
            // Hidden.
            return ((Visibility)value) == Visibility.Visible ? true : false;
        }
    }
}
