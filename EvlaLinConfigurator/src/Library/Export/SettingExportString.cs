/*
 * Extension methods that turn each kind of configuration setting into one line of readable text
 * for exports. The overload is chosen by the argument's compile-time type, so a setting held as
 * the base ConfigUiItem gets the base overload, which returns null.
 */
using EvlaLinConfigurator.UiCore;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Scheduler;

namespace EvlaLinConfigurator.Library.Export
{
    public static class SettingExportString
    {
        /// <summary>
        /// A checked box replaces the number, so its checkbox text is shown; otherwise value and
        /// units, as in 12 V.
        /// </summary>
        public static string DisplayString(this SettingNumber Item)
        {
            if (Item.Checked)
            {
                return Item.CheckBoxText;
            }

            return Item.UserValue + " " + Item.UserUnits;
        }

        public static string DisplayString(this SettingBool Item)
        {
            if (Item.Option1Checked)
            {
                return Item.Option1KeyString;
            }

            return Item.Option2KeyString;
        }

        /// <summary>
        /// Joins the localized names of the selections with a comma and a space; returns null when
        /// the list is null or empty.
        /// </summary>
        public static string DisplayString(this SettingList Item)
        {
            string ReturnString = null;

            if (Item.SelectedItems != null)
            {
                foreach (string Selection in Item.SelectedItems)
                {
                    if (ReturnString != null)
                    {
                        ReturnString += ", ";
                    }

                    ReturnString += Item.Host.UiCulture.CultureSource.GetUserName(Selection);
                }
            }

            return ReturnString;
        }

        public static string DisplayString(this SettingText Item)
        {
            return Item.DisplayValueString;
        }

        /// <summary>
        /// Built-in sensor curves report only their name; custom ones list their table points, for
        /// example (4mA, 0bar), (20mA, 10bar).
        /// </summary>
        public static string DisplayString(this SettingSender Item)
        {
            if (Item.SenderSelectedItem == null)
            {
                return "No table picked.";
            }

            string ReturnString = "Name = " + Item.ContentView.DisplayValueString;

            if (!Item.IsCustomSender)
            {
                return ReturnString + ", Sensor Curve = " + Item.SenderSelectedItem.Name;
            }
            
            // else it's custom
            if (Item.SelectedTable == null)
            {
                return ReturnString + " ,Invalid Data.";
            }

            // The resistor is only listed for 4-20 mA (current) sensors, as in the CSV and HTML exports.
            if (Item.SelectedTable.SensorType == ZenteVel.Sender.InputType.SenderType.Current)
            {
                ReturnString = ReturnString + ", Current Resistor = " + Item.SelectedTable.CurrentResistorOhms.ToString() + "Ohms";
            }

            ReturnString += ", Data = ";
            for (int i = 0; i < Item.SelectedTable.NumOfEntries; i++)
            {
                if (i != 0)
                {
                    ReturnString += ", ";
                }

                ReturnString = ReturnString + "(" + Item.SelectedTable.XValues[i].ToString() + Item.SelectedTable.XUnit + ", " + 
                    Item.SelectedTable.YValues[i].ToString() + Item.SelectedTable.YUnit + ")";
            }

            return ReturnString;
        }

        /// <summary>
        /// Each entry's text begins with a comma, so the result starts with a comma and a space,
        /// and is null for an enabled scheduler with no entries.
        /// </summary>
        public static string DisplayString(this SettingScheduler Item)
        {
            if (!Item.IsEnabled)
            {
                return "Disabled";
            }

            string ReturnString = null;
            foreach (SettingSchedulerItem Entry in Item.Schedulers)
            {
                ReturnString = ReturnString + ", Start Time = " + Entry.StartTime;
                ReturnString = ReturnString + ", Stop Time = " + Entry.StopTime;

                // Four wordings: daily or weekly, each either as a repeating interval with start
                // date and prealarm or as a plain daily or weekly-on-days line.
                if (Entry.IsDaily && Item.IsIntervalType)
                {
                    ReturnString = ReturnString + ", Schedule = Run every " + Entry.DailyInterval.ToString() + " days starting on " + Entry.StartDate.ToString() + ". Prealarm for " + Entry.PreAlarmTime.ToString() + " minutes before starting.";
                }
                else if (Entry.IsDaily)
                {
                        ReturnString += ", Schedule = Daily";
                }
                else if (Item.IsIntervalType)
                {
                    ReturnString = ReturnString + ", Schedule = Run every " + Entry.WeeklyInterval.ToString() + " weeks on " + Entry.DaysOfWeekToString() + " starting on " + Entry.StartDate.ToString() + ". Prealarm for " + Entry.PreAlarmTime.ToString() + " minutes before starting.";
                }
                else
                {
                    ReturnString = ReturnString + ", Schedule = Weekly on " + Entry.DaysOfWeekToString();
                }
            }

            return ReturnString;
        }

        /// <summary>
        /// Base case for items whose static type is ConfigUiItem; they yield no text.
        /// </summary>
        public static string DisplayString(this ConfigUiItem Item)
        {
            return null;
        }
    }
}
