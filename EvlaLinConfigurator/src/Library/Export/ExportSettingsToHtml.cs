/*
 * Renders the same settings tree as an HTML page: a style block, a heading with the config name
 * and supported devices, then a table. The table has one row per group or setting, and each row's
 * first cell carries a data-indent attribute for its nesting level. Output is built in the
 * inherited _FinalOutput in three stages: the constructor writes the page head and styles,
 * VistedStarted adds the headings and opens the table, and VisitEnded closes the table and the
 * page. A relative instance skips all three stages and yields bare rows, which repeating groups
 * splice in from nested instances.
 */
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.Scheduler;
using ZenteVel.Package.Device;
using System;

namespace EvlaLinConfigurator.Library.Export
{
    public class ExportSettingsToHtml : ExportSettingsBase
    {
        // Private Data
        private bool _Relative;



        // Public Functions
        public ExportSettingsToHtml(
                        bool  ExportOnlyVisibleSettings,
                        bool    Relative = false,
                        int     StartingIndex = 0
            )
            : base( ExportOnlyVisibleSettings, StartingIndex )
        {
            // A relative instance produces only table rows for splicing into a parent's table, so
            // it needs none of the page markup below.
            _Relative = Relative;

            // Only do this if not relative
            if( !_Relative )
            {
                // The stylesheet maps data-indent values 1 through 7 to left padding in 20px
                // steps, so indent 3 gives 60px; level 0 and levels above 7 match no rule and keep
                // the default padding.
                _FinalOutput =
                    "<!DOCTYPE html>\r\n" +
                    "  <html>\r\n" +
                    "      <body>\r\n" +
                    "          <style>\r\n" +
                    "              table {\r\n" +
                    "                  border-collapse: collapse;\r\n" +
                    "                  width: 100%;\r\n" +
                    "              }\r\n\r\n" +
                    "              td {\r\n" +
                    "                  border-bottom: 1px solid #ddd;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:first-child[data-indent=\"1\"] {\r\n" +
                    "                  padding-left: 20px;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:first-child[data-indent=\"2\"] {\r\n" +
                    "                  padding-left: 40px;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:first-child[data-indent=\"3\"] {\r\n" +
                    "                  padding-left: 60px;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:first-child[data-indent=\"4\"] {\r\n" +
                    "                  padding-left: 80px;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:first-child[data-indent=\"5\"] {\r\n" +
                    "                  padding-left: 100px;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:first-child[data-indent=\"6\"] {\r\n" +
                    "                  padding-left: 120px;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:first-child[data-indent=\"7\"] {\r\n" +
                    "                  padding-left: 140px;\r\n" +
                    "              }\r\n\r\n" +
                    "              tr:hover {\r\n" +
                    "                  background-color: #f5f5f5;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:not(:last-child) {\r\n" +
                    "                  white-space: nowrap;\r\n" +
                    "              }\r\n\r\n" +
                    "              td:last-child {\r\n" +
                    "                  width: 100%;\r\n" +
                    "                  padding-left: 20px;\r\n" +
                    "             }\r\n" +
                    "         </style>";
            }
            
        }



        // Overridden Functions of ExportSettingsBase
        public override void VistedStarted(
                IConfigUiHost               Host,
                ConfigXmlInfo               ConfigInfo
            )
        {
            // Only do this if not relative
            if( _Relative )
            {
                return;
            }

            // The config name and the device names are looked up by key in the host's culture
            // source; each device name is followed by its firmware versions for
            // ConfigInfo.MemMapVersions, in parentheses and joined with commas.
            _FinalOutput += "<h2>" + Host.UiCulture.CultureSource.GetUserName( ConfigInfo.ConfigNameCultureKey ) + "</h2>\r\n" +
                "        <h4>Supported Devices (Firmware Version(s)):\r\n";

            for( int i = 0; i < ConfigInfo.DeviceKeys.Count; i++ )
            {
                // A DeviceMng is created per device key here only to look up that device's
                // firmware versions.
                DeviceMng Device = DeviceMng.Create( ConfigInfo.DeviceKeys[i] );

                _FinalOutput += Host.UiCulture.CultureSource.GetUserName( ConfigInfo.DeviceKeys[i] ) + " (" +
                    String.Join(", ", Device.GetFirmwareVersions( ConfigInfo.MemMapVersions) ) + ")";
            }

            // The table opened here stays open until VisitEnded closes it, so rows written between
            // the two calls land inside it.
            _FinalOutput +=  "</h4>\r\n        <table>";
        }



        protected override string CreateGroupLine(
            int     Index,
            string  Name
            )
        {
            // Group names are written as bold rows with an empty value cell, and the text is
            // HTML-encoded.
            return
                "<tr>\r\n"
                +
                "    <td data-indent=\"" + Index.ToString() + "\"><strong>" + System.Net.WebUtility.HtmlEncode( Name ) + "</strong></td>\r\n"
                +
                "    <td> </td>\r\n"
                +
                "</tr>";
        }

        protected override string CreateSettingLine
            (
                int                     Index,
                ConfigUiItem            Item
            )
        {
            // The type checks follow the same order as in the CSV exporter, and unmatched items
            // become a plain two-cell row.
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

            // User names and display strings are HTML-encoded, so any markup characters in them
            // are shown as text.
            return
                "<tr>\r\n"
                +
                "    <td data-indent=\"" + Index.ToString() + "\">" + System.Net.WebUtility.HtmlEncode( Item.UserName ) + "</td>\r\n"
                +
                "    <td>" + System.Net.WebUtility.HtmlEncode( (string)SettingExportString.DisplayString( (dynamic)Item ) ) + "</td>\r\n"
                +
                "</tr>";
        }

        /// <summary>
        /// Only a top-level export closes the table, body and html elements that were opened by the
        /// constructor and VistedStarted.
        /// </summary>
        public override void VisitEnded()
        {
            // Only do this if not relative
            if( _Relative )
            {
                return;
            }

            _FinalOutput +=
                "        </table>\r\n" +
                "    </body>\r\n" +
                "</html>";
        }



        // Private Functions, for special line outputs
        private string CreateSenderTableLines
            (
            int Index,
                EvlaLinConfigurator.UiCore.SettingSender      Item
            )
        {
            // The value cell of this opening row is filled in by one of the branches below.
            string Output = "<tr><td data-indent=\"" + Index.ToString() + "\">" + System.Net.WebUtility.HtmlEncode( Item.UserName ) + "</td>";

            // Nothing to add
            if( Item.SenderSelectedItem == null )
            {
                // With no sender chosen, the row ends here with a message in its value cell.
                return Output + "<td>Sender: no table picked.</td></tr>";
            }

            Output += "<td></td></tr>";

            // Detail rows sit one level under the sender's own row.
            Index++;

            Output += "<tr><td data-indent=\"" + Index.ToString() + "\">Name</td><td>" + System.Net.WebUtility.HtmlEncode( Item.ContentView.DisplayValueString ) + "</td></tr>";

            // Built-in senders end with the curve name, and only custom senders go on to the table
            // checks.
            if( !Item.IsCustomSender )
            {
                return Output + "<tr><td data-indent=\"" + Index.ToString() + "\">Sensor Curve</td><td>" + System.Net.WebUtility.HtmlEncode( Item.SenderSelectedItem.Name ) + "</td></tr>";
            }
            
            if( Item.SelectedTable == null )
            {
                return Output + "<tr><td>Custom Sender: invalid.</td></tr>";
            }
            

            // A current-type sensor adds its resistor value before the data row.
            if( Item.SelectedTable.SensorType == ZenteVel.Sender.InputType.SenderType.Current )
            {
                Output += "<tr><td data-indent=\"" + Index.ToString() + "\">4-20mA Resistor</td><td>" + Item.SelectedTable.CurrentResistorOhms.ToString() + " Ohms</td></tr>";
            }

            // Unlike the CSV form, all table points go into the value cell of a single Data row as
            // comma-separated pairs; entries (1, 10) and (2, 20) with units u and v give "(1 u, 10
            // v), (2 u, 20 v)".
            Output += "<tr><td data-indent=\"" + Index.ToString() + "\"> Data</td><td>";

            // Now append the lines
            for( int i=0; i < Item.SelectedTable.NumOfEntries; i++ )
            {
                // The separator goes before every pair except the first.
                if( i != 0 )
                {
                    Output += ", ";
                }

                Output += "(" + Item.SelectedTable.XValues[i].ToString() + " " + Item.SelectedTable.XUnit + ", " +
                    Item.SelectedTable.YValues[i].ToString() + " " + Item.SelectedTable.YUnit + ")";
            }

            Output += "</td></tr>";

            return Output;
        }

        private string CreateSchedulerLines
            (
                int             Index,
                SettingScheduler    Item
            )
        {
            string Output = "<tr><td data-indent=\"" + Index.ToString() + "\">" + System.Net.WebUtility.HtmlEncode( Item.UserName ) + "</td>";

            // Disabled?
            if( !Item.IsEnabled )
            {
                // A disabled scheduler is a single row, and its entries are not listed.
                return Output + "<td>Disabled</td></tr>";
            }

            Index++;

            // An enabled scheduler leaves its own value cell empty and lists its entries in the
            // rows below.
            Output += "<td></td></tr>";

            int Count = 1;
            // Go through each item
            foreach( SettingSchedulerItem SettingItem in Item.Schedulers )
            {
                // Count labels the entries from 1, written as "1-", "2-" in the first cell.
                Output += "<tr><td data-indent=\"" + Index.ToString() + "\">" + Count.ToString() + "-</td><td></td></tr>";

                // An entry's fields go one level under its number row, and each path through the
                // loop body decrements Index again, so the next entry starts at the same level; a
                // scheduler at 0 puts "1-" at 1 and the fields at 2.
                Index++;

                Output += "<tr><td data-indent=\"" + Index.ToString() + "\">Start Time</td><td>" + SettingItem.StartTime + "</td></tr>";
                Output += "<tr><td data-indent=\"" + Index.ToString() + "\">Stop Time</td><td>" + SettingItem.StopTime + "</td></tr>";

                // Daily with interval is tested before plain daily; both restore Index and advance
                // Count, then skip the weekly branches with continue.
                if( SettingItem.IsDaily && Item.IsIntervalType )
                {
                    Output += "<tr><td data-indent=\"" + Index.ToString() + "\">Schedule</td><td>" +
                        "Run every " + SettingItem.DailyInterval.ToString() + " days starting on " + SettingItem.StartDate.ToString() +
                        ". Prealarm for " + SettingItem.PreAlarmTime.ToString() + " minutes before starting." + "</td></tr>";
                    Count++;
                    Index--;
                    continue;
                }

                if( SettingItem.IsDaily )
                {
                    Output += "<tr><td data-indent=\"" + Index.ToString() + "\">Schedule</td><td>" + "Daily" + "</td></tr>";
                    Count++;
                    Index--;
                    continue;
                }

                // Weekly entries show the interval, start date and pre-alarm minutes only for
                // interval-type schedulers, and otherwise only the days.
                if( Item.IsIntervalType )
                {
                    Output += "<tr><td data-indent=\"" + Index.ToString() + "\">Schedule</td><td>" +
                        "Run every " + SettingItem.WeeklyInterval.ToString() + " weeks on " + SettingItem.DaysOfWeekToString()
                        + " starting on " + SettingItem.StartDate.ToString() + ". Prealarm for " + SettingItem.PreAlarmTime.ToString() +
                        " minutes before starting." + "</td></tr>";
                }
                else
                {
                    Output += "<tr><td data-indent=\"" + Index.ToString() + "\">Schedule</td><td>" +
                        "Weekly on " + SettingItem.DaysOfWeekToString() + "</td></tr>";
                }

                Index--;
                Count++;
            }
            return Output;
        }

        private string CreateRepeatingGroupLines
            (
                int     Index,
                SettingRepeatGroup  Item
            )
        {
            string Output = "<tr><td data-indent=\"" + Index.ToString() + "\">" + System.Net.WebUtility.HtmlEncode( Item.UserName ) + "</td>";

            // An empty group is a single row with "No items" in its value cell.
            if( Item.GroupSettingsItems.Count == 0 )
            {
                return Output + "<td>No items</td></tr>";
            }

            // Member rows are numbered one level below the group's own row.
            Index++;

            Output += "<td></td></tr>";

            int Count = 1;

            // Go through each item
            foreach( SettingRepeatGroupItem GroupItem in Item.GroupSettingsItems )
            {
                Output += "<tr><td data-indent=\"" + Index.ToString() + "\">" + Count.ToString() + "-</td><td></td></tr>";


                // Each member is rendered by a relative exporter whose rows start one level below
                // the "n-" row; because relative instances skip the page head and table tags, the
                // rows returned by GetOutput fit straight into this table, and nested repeating
                // groups recurse the same way.
                ExportSettingsToHtml Export = new ExportSettingsToHtml( _ExportOnlyVisible, true, Index+1 );

                GroupItem.Host.Visit( Export );

                Output += Export.GetOutput;

                Count++;
            }
            return Output;
        }
    }
}
