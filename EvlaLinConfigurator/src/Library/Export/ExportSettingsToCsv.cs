/*
 * Renders a tree of configuration settings as two-column CSV text, with one quoted name cell and
 * one quoted value cell per line. Nesting is shown by four spaces per level in front of the name.
 * The two overrides supply group rows and setting rows to ExportSettingsBase, and the starting
 * text goes into the inherited _FinalOutput. CreateSettingLine routes senders, schedulers and
 * repeating groups to their own writers and formats every other item through SettingExportString.
 * Repeating groups are exported by visiting each member's host with a fresh relative instance and
 * splicing its output in.
 */
using System;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Scheduler;

namespace EvlaLinConfigurator.Library.Export
{
    public class ExportSettingsToCsv : ExportSettingsBase
    {
        // Private Constants
        private const string WHITE_SPACE_FOR_INDENT = "    ";

        // Private Data
        private bool _Relative;



        // Public Functions
        public ExportSettingsToCsv( 
                bool            ExportOnlyVisibleSettings,
                string          ConfigName,
                string          SupportedDevices,
                bool            Relative = false,
                int             StartingIndex = 0
            )
            : base( ExportOnlyVisibleSettings, StartingIndex )
        {
            // _Relative marks a nested export inside a repeating group, where ConfigName and
            // SupportedDevices are not used; the repeating-group writer passes null for both.
            _Relative = Relative;

            // Only do this if not relative
            if( !_Relative )
            {
                // A top-level export opens with two header lines, the config name and the
                // supported devices, each ending in a comma so it reads as a row with an empty
                // second cell.
                _FinalOutput = ConfigName + "," + Environment.NewLine +
                    "Supported Devices (Firmware Version(s)): " + SupportedDevices+ "," + Environment.NewLine;
            }
        }



        // Private Functions
        private string CreateName(
                string  Name,
                int     Index
            )
        {
            // Starting from null works because concatenating null with a string yields the string,
            // so Index 0 or any negative Index returns Name unchanged; Index 2 with "Gain" gives
            // eight spaces followed by "Gain".
            string Output = null;

            // Create the desired white space here
            for( int i = 0; i < Index; i++ )
            {
                Output += WHITE_SPACE_FOR_INDENT;
            }

            return Output + Name;
        }



        // Overridden Functions of ExportSettingsBase
        protected override string CreateGroupLine
        (
            int     Index,
            string  Name
            )
        {
            // A group row carries only the indented name, and its value cell is an empty quoted
            // string.
            return "\"" + CreateName( Name, Index ) + "\",\"\"" + Environment.NewLine;
        }

        protected override string CreateSettingLine
            (
                int                                 Index,
                ZenteVel.ConfigSettings.Settings.ConfigUiItem   Item
            )
        {
            // The order of these checks decides which writer handles an item that matches more
            // than one type; anything unmatched falls through to the generic row at the end.
            if( Item is EvlaLinConfigurator.UiCore.SettingSender )
            {
                return CreateSenderTableLines( Index, Item as EvlaLinConfigurator.UiCore.SettingSender );
            }

            if( Item is SettingScheduler )
            {
                return CreateSchedulerLines( Index, Item as SettingScheduler );
            }

            if( Item is SettingRepeatGroup )
            {
                return CreateRepeatingGroupLines( Index, Item as SettingRepeatGroup );
            }

            // The dynamic cast makes the DisplayString overload be chosen at run time from the
            // item's actual type rather than from ConfigUiItem.
            return "\"" + CreateName( Item.UserName, Index ) + "\",\"" + SettingExportString.DisplayString( (dynamic)Item ) + "\"" + Environment.NewLine;
        }




        // Private Functions, for special line outputs
        private string CreateSenderTableLines
            (
            int                                   Index,
                EvlaLinConfigurator.UiCore.SettingSender      Item
            )
        {
            // The value cell opened here is closed by one of the branches below, either with a
            // message or left empty.
            string Output = "\"" + CreateName( Item.UserName, Index ) + "\",\"";

            // Nothing to add
            if( Item.SenderSelectedItem == null )
            {
                Output += "Sender: no table picked." + "\"" + Environment.NewLine;
                return Output;
            }

            // Add final double-quote
            Output += "\"" + Environment.NewLine;

            // Detail rows sit one level under the sender's own row.
            Index++;

            Output += "\"" + CreateName( "Name", Index ) + "\",\"" + Item.ContentView.DisplayValueString + "\"" + Environment.NewLine;

            // Built-in senders end with the chosen curve's name, and only custom senders go on to
            // list their table.
            if( !Item.IsCustomSender )
            {
                Output += "\"" + CreateName( "Sensor Curve", Index ) + "\",\"" + Item.SenderSelectedItem.Name + "\"" + Environment.NewLine;
                return Output;
            }
          
            if( Item.SelectedTable == null )
            {
                Output += "\"" + CreateName( "Custom Curve: invalid.", Index ) + "\",\"\"" + Environment.NewLine;
                return Output;
            }
            

            // Only current-type sensors get a resistor row, and it is placed before the Data
            // heading.
            if( Item.SelectedTable.SensorType == ZenteVel.Sender.InputType.SenderType.Current )
            {
                Output += "\"" + CreateName( "4-20mA Resistor", Index ) + "\",\"" + Item.SelectedTable.CurrentResistorOhms.ToString() + " Ohms" + "\"" + Environment.NewLine;
            }

            Output += "\"" + CreateName( "Data", Index ) + "\",\"" + "\"" + Environment.NewLine;
            // Table points go one level deeper than the Data heading, one row per entry, with the
            // X value and unit in the name cell and the Y value and unit in the value cell.
            Index++;

            // Now append the lines
            for( int i=0; i < Item.SelectedTable.NumOfEntries; i++ )
            {
                Output += "\"" + CreateName( Item.SelectedTable.XValues[i].ToString() + " " + Item.SelectedTable.XUnit, Index ) + "\",\"" +
                    Item.SelectedTable.YValues[i].ToString() + " " + Item.SelectedTable.YUnit + "\"" + Environment.NewLine;
            }

            return Output;
        }

        private string CreateSchedulerLines
            (
                int             Index,
                SettingScheduler    Item
            )
        {
            // A disabled scheduler produces this single row; an enabled one leaves the value cell
            // empty and lists its entries underneath.
            string Output = "\"" + CreateName( Item.UserName, Index ) + "\",\"";

            // Disabled?
            if( !Item.IsEnabled )
            {
                return Output + "Disabled" + "\"" + Environment.NewLine;
            }

            Index++;

            Output += "\"" + Environment.NewLine;

            // Count numbers the entries from 1, written as "1-", "2-" in the name column.
            int Count = 1;

            // Go through each item
            foreach( SettingSchedulerItem SettingItem in Item.Schedulers )
            {
                Output += "\"" + CreateName( Count.ToString() + "-", Index ) + "\",\"\"" + Environment.NewLine;

                // An entry's fields go one level under its number row, and every path through the
                // loop body undoes this increment before the next entry, so all entries start at
                // the same level; with Index 0 the scheduler row is at 0, "1-" at 1 and "Start
                // Time" at 2.
                Index++;

                Output += "\"" + CreateName( "Start Time", Index ) + "\",\"" + SettingItem.StartTime + "\"" + Environment.NewLine;
                Output += "\"" + CreateName( "Stop Time", Index ) + "\",\"" + SettingItem.StopTime + "\"" + Environment.NewLine;

                // Four layouts follow: daily with interval, plain daily, weekly with interval and
                // plain weekly. Daily with interval is tested first so that it wins over plain
                // daily.
                if( SettingItem.IsDaily && Item.IsIntervalType )
                {
                    Output += "\"" + CreateName( "Schedule", Index ) + "\",\"" +
                        "Run every " + SettingItem.DailyInterval.ToString() + " days starting on " + SettingItem.StartDate.ToString() + ". Prealarm for " + SettingItem.PreAlarmTime.ToString() + " minutes before starting." + "\"" +  Environment.NewLine;
                    Count++;
                    Index--;
                    continue;
                }

                // Plain daily entries state only "Daily" and skip the weekly branches.
                if( SettingItem.IsDaily )
                {
                    Output += "\"" + CreateName( "Schedule", Index ) + "\",\"" + "Daily" + "\"" + Environment.NewLine;
                    Count++;
                    Index--;
                    continue;
                }

                // Weekly entries show the interval, start date and pre-alarm minutes only for
                // interval-type schedulers, and otherwise only the days.
                if( Item.IsIntervalType )
                {
                    Output += "\"" + CreateName( "Schedule", Index ) + "\",\"" +
                        "Run every " + SettingItem.WeeklyInterval.ToString() + " weeks on " + SettingItem.DaysOfWeekToString() 
                        + " starting on " + SettingItem.StartDate.ToString() + ". Prealarm for " + SettingItem.PreAlarmTime.ToString() +
                        " minutes before starting." + "\"" + Environment.NewLine;
                }
                else
                {
                    Output += "\"" + CreateName( "Schedule", Index ) + "\",\"" +
                        "Weekly on " + SettingItem.DaysOfWeekToString() + "\"" + Environment.NewLine;
                }




                Index--;
                Count++;
            }
            return Output;
        }

        private string CreateRepeatingGroupLines
            (
                int                 Index,
                SettingRepeatGroup  Item
            )
        {
            string Output = "\"" + CreateName( Item.UserName, Index ) + "\",\"";

            // An empty group yields one row reading "No items" and nothing nested.
            if( Item.GroupSettingsItems.Count == 0 )
            {
                return Output + "No items" + "\"" + Environment.NewLine;
            }

            Index++;

            Output += "\"" + Environment.NewLine;

            int Count = 1;

            // Go through each item
            foreach( SettingRepeatGroupItem GroupItem in Item.GroupSettingsItems )
            {
                Output += "\"" + CreateName( Count.ToString() + "-", Index ) + "\",\"\"" + Environment.NewLine;


                // Each member gets its own relative exporter, so no header is written, with rows
                // starting one level below the "n-" row; visiting the member's host fills it, and
                // GetOutput returns the rows, so nested repeating groups are handled by the same
                // recursion.
                ExportSettingsToCsv Export = new ExportSettingsToCsv( _ExportOnlyVisible, null, null, true, Index + 1);

                GroupItem.Host.Visit( Export );

                Output += Export.GetOutput;

                Count++;
            }
            return Output;
        }
    }
}
