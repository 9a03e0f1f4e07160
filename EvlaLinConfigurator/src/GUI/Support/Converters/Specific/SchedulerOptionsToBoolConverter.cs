/*
 * Maps a SchedulerOptions flag value to a bool and back. Options selects which flags count:
 * Convert gives true when the bound value has APIControlled or SingleCore and Options has that
 * same flag. ConvertBack rebuilds one flag from true, which works only when Options holds exactly
 * one flag.
 */
using ZenteVel.ConfigSettings.Settings.Scheduler;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace EvlaLinConfigurator.GUI.Support.Converters.Specific
{
    [ValueConversion(typeof(SchedulerOptions), typeof(bool))]
    public class SchedulerOptionsToBoolConverter : IValueConverter
    {
        [TypeConverter(typeof(EnumConverter))]
        public SchedulerOptions Options { get; set; }

        public SchedulerOptionsToBoolConverter()
        {
            // The default watches both flags, so with this default ConvertBack of true throws; a
            // two-way binding needs Options set to a single flag.
            this.Options = SchedulerOptions.APIControlled | SchedulerOptions.SingleCore;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isFound = false;
            SchedulerOptions optionsToCheck = (SchedulerOptions)value;

            // None matches nothing and gives false. With value APIControlled|SingleCore and
            // Options SingleCore, the first test fails and the second passes, giving true.
            if ((optionsToCheck != SchedulerOptions.None))
            {
                if ((optionsToCheck.HasFlag(SchedulerOptions.APIControlled)) &&
                    (this.Options.HasFlag(SchedulerOptions.APIControlled)))
                {
                    isFound = true;
                }
                else if ((optionsToCheck.HasFlag(SchedulerOptions.SingleCore)) &&
                         (this.Options.HasFlag(SchedulerOptions.SingleCore)))
                {
                    isFound = true;
                }
            }

            return isFound;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SchedulerOptions result = SchedulerOptions.None;

            // False converts back to None whatever Options holds.
            if ((bool)value)
            {
                if (this.Options == SchedulerOptions.APIControlled)
                {
                    result = SchedulerOptions.APIControlled;
                }
                else if (this.Options == SchedulerOptions.SingleCore)
                {
                    result = SchedulerOptions.SingleCore;
                }
                else
                {
                    throw new InvalidOperationException("Multiple flags set. " +
                                "Can't determine SchedulerOption(s) that was set.");
                }
            }

            return result;
        }
    }
}
