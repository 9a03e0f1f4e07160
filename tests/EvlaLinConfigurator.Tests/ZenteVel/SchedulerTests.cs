/*
 * Tests SettingScheduler against a data source whose clock never moves. Each test builds a
 * scheduler through Create, loads it from key/value items or from flat legacy settings, then
 * checks what it saves or holds. The round-trip theory passes data from the items to a device byte
 * block and back, comparing both the saved dictionaries and the blocks. Update must therefore run
 * before GetLowLevelData and Saved. Saved finds the entry by the key that Create assigns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings.Scheduler;
using ZenteVel.DataHandlers;
using ZenteVel.Setting;

namespace EvlaLinConfigurator.Tests.ZenteVel
{
    public class SchedulerTests
    {
        /// <summary>
        /// The data source that SettingScheduler.Init takes, as the program's SchedulerXmlUtil is
        /// one; its clock stands at Tuesday 10 March 2026, 08:00.
        /// </summary>
        private class Source : ISettingSourceCommon, ISettingSchedulerUtil, ICurrentTime
        {
            /// <summary>
            /// The type string passed to Create for each case, handed back by GetTypeName.
            /// </summary>
            private readonly string _Type;
            public Source(string Type) { _Type = Type; }
            public string GetTypeName() => _Type;
            public ICurrentTime Time => this;
            /// <summary>
            /// A fixed Now keeps any date-based result the same whichever day the tests run.
            /// </summary>
            public DateTime Now => new DateTime(2026, 3, 10, 8, 0, 0);
            public DateTime Today => Now.Date;
            /// <summary>
            /// DateTime.Parse with the invariant culture reads an ISO date such as 2026-03-19 the
            /// same way on any machine.
            /// </summary>
            public DateTime Parse(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);
            public bool TryParse(string s, out DateTime result) => DateTime.TryParse(s, out result);
            public IDataHandler GetDataHandler() => null;
            public bool GetCanStore() => true;
            public bool GetVisibility() => true;
            public RWType GetRwType() => RWType.ReadWrite;
            public void UpdateDisplayIndex(string Index) { }
        }

        /// <summary>
        /// Every scheduler here gets the key Sch, which Saved depends on to find its entry. Init
        /// receives nulls for its first two arguments and the Source as its third.
        /// </summary>
        private static SettingScheduler Create(string Type)
        {
            var Setting = new SettingScheduler { Key = "Sch" };
            Setting.Init(null, null, new Source(Type));
            return Setting;
        }

        /// <summary>
        /// The scheduler's entry in a settings file.
        /// </summary>
        private static Dictionary<string, string> Saved(SettingScheduler Setting)
        {
            var Store = new Settings();
            // GetSettingsDictionary adds the scheduler's entry to Store, and that entry's Dict of
            // strings is what the tests compare.
            Setting.GetSettingsDictionary(Store);
            return Store["Sch"].Dict;
        }

        /// <summary>
        /// Schedulers loaded from a settings file are written to the device block, and that block
        /// read back gives the same schedulers and the same block; a block without schedulers
        /// reads back as disabled.
        /// </summary>
        [Theory]
        [InlineData("TgWeekSch", "SchedulerCount=2;RecurrenceType_0=Daily;StartTime_0=360;Duration_0=90;RecurrenceType_1=Weekly;DaysOfWeek_1=Sunday,Friday;StartTime_1=1200;Duration_1=30")]
        [InlineData("TgWeekSchWOptions", "SchedulerCount=2;RecurrenceType_0=Weekly;DaysOfWeek_0=Monday,Wednesday;StartTime_0=480;Duration_0=60;Options_0=Resume;RecurrenceType_1=Weekly;DaysOfWeek_1=Tuesday;StartTime_1=600;Duration_1=45")]
        [InlineData("TgProWeekSch", "SchedulerCount=2;RecurrenceType_0=Weekly;DaysOfWeek_0=Sunday,Saturday;StartTime_0=0;Duration_0=30;RecurrenceType_1=Weekly;DaysOfWeek_1=Monday;StartTime_1=750;Duration_1=120")]
        [InlineData("TgProHybridWeekSch", "SchedulerCount=2;RecurrenceType_0=Daily;StartTime_0=1290;Duration_0=45;RecurrenceType_1=Weekly;DaysOfWeek_1=Sunday,Wednesday;StartTime_1=420;Duration_1=60")]
        [InlineData("TeStartInhibitDailySch", "SchedulerCount=2;RecurrenceType_0=Daily;StartTime_0=300;Duration_0=120;RecurrenceType_1=Daily;StartTime_1=1020;Duration_1=180")]
        [InlineData("400GenExer", "RecurrenceType_0=Weekly;DaysOfWeek_0=Thursday;StartTime_0=600;Duration_0=30;Interval_0=2;StartDate_0=2026-03-19;PreAlarm_0=10")]
        [InlineData("TgProExer", "RecurrenceType_0=Daily;StartTime_0=1125;Duration_0=20;Interval_0=3;StartDate_0=2026-11-02;PreAlarm_0=5")]
        public void DeviceBlockReadsBackAsTheSameSchedulers(string Type, string Items)
        {
            var Written = Create(Type);
            // Each item string is split on ';' and then on '=' into a dictionary. ToDictionary
            // throws on a repeated key, so each key may appear only once per case. The 400GenExer
            // and TgProExer cases give no SchedulerCount.
            Written.Update(new SetInfo(Items.Split(';').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1])), null);
            var Expected = Saved(Written);
            // Enabled must be "true" after loading items, in contrast with the empty block checked
            // at the end.
            Assert.Equal("true", Expected["Enabled"]);
            // Item1 of the returned tuple is the device byte block.
            byte[] Block = Written.GetLowLevelData(null).Item1;

            var Read = Create(Type);
            // A fresh scheduler fed only the block must produce the same saved dictionary and,
            // byte for byte, the same block.
            Read.Update(Block);
            Assert.Equal(Expected, Saved(Read));
            Assert.Equal(Block, Read.GetLowLevelData(null).Item1);

            var Empty = Create(Type);
            // The block of a scheduler never given items must read back with IsEnabled false.
            Empty.Update(Empty.GetLowLevelData(null).Item1);
            Assert.False(Empty.IsEnabled);
        }

        /// <summary>
        /// An older settings file holds the exerciser as flat settings, its repeat interval in
        /// days; 14 days on the 19th (a Thursday) is every second Thursday.
        /// </summary>
        [Fact]
        public void FlatExerciserSettingsLoadTheirRepeatIntervalInWeeks()
        {
            // Each flat setting becomes an entry with Key and Value, as a settings file would hold
            // it.
            var Flat = new Settings();
            foreach (var p in "sboExerciserEnable=true;snuExerciserPrealarm=10;snuExerciserRunTime=30;snuExerciserStartDate=19;snuExerciserStartHour=10;snuExerciserRepeatInterval=14".Split(';').Select(p => p.Split('=')))
                Flat.AddSetting(p[0], new Dictionary<string, string> { ["Key"] = p[0], ["Value"] = p[1] });
            var Setting = Create("400GenExer");
            // An empty SetInfo means every value comes from the Flat settings in the second
            // argument. A RepeatInterval of 14 days becomes WeeklyInterval 14 / 7 = 2.
            Setting.Update(new SetInfo(), Flat);
            Assert.True(Setting.Schedulers[0].IsWeekly);
            Assert.Equal(2, Setting.Schedulers[0].WeeklyInterval);
            Assert.Equal(DayOfWeek.Thursday, Setting.Schedulers[0].StartDate.Value.DayOfWeek);
        }
    }
}
