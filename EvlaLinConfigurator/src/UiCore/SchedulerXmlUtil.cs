/*
 * Gives scheduler settings the type name read from the display XML, and acts as their clock by
 * returning local system time and parsing date strings.
 */
using EvlaLinConfigurator.UiCore;
using EvlaLinConfigurator.UiCore.ConfigMng;
using EvlaLinConfigurator.UiCore.Settings;
using ZenteVel.ConfigSettings.Settings.Scheduler;
using ZenteVel.Logging;
using System;
using System.Windows.Controls;

namespace EvlaLinConfigurator.UiCore
{
    public class SchedulerXmlUtil : SettingsSource, ISettingSchedulerUtil, ICurrentTime
    {
        public SchedulerXmlUtil(string Key, ISettingDisplaySource DataSource)
         : base(Key, DataSource)
        {
        }

        public string GetTypeName()
        {
            // If the Type element or its Name attribute is missing, this returns null instead of
            // throwing.
            return Source.GetDisplayXml(Key, DisplayIndex)?.Element("Type")?.Attribute("Name")?.Value;
        }

        /// <summary>
        /// Returns this same object, so callers asking for a clock get this class's Now, Today and
        /// parsing methods.
        /// </summary>
        public ICurrentTime Time => this;

        public DateTime Now => DateTime.Now;

        public DateTime Today => DateTime.Today;

        public DateTime Parse(string s)
        {
            try
            {
                // Invariant culture makes the result independent of the machine's regional
                // settings.
                return DateTime.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                Log.Logger.LogEvent(LogEventType.Warning, LogEvents.ApplicationMessage, "SchedulerXmlUtil>Parse: Exception {0} when parsing string {1}", ex, s);
                // After logging, the original exception is rethrown so callers still see the
                // failure.
                throw;
            }
        }

        public bool TryParse(string s, out DateTime result)
        {
            // No culture is passed here, so unlike Parse this uses the current culture, and it
            // returns false instead of throwing.
            return DateTime.TryParse(s, out result);
        }
    }
}
