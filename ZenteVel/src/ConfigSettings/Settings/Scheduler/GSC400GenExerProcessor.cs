using ZenteVel.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// The GSC400 generator exerciser: one item as six little-endian words, in the order of the
    /// flat exerciser settings that SettingScheduler writes beside it.
    /// </summary>
    /// <remarks>GSC400 Exerciser<list type="bullet"><item>Byte0-1=Enable 1=On 0=Off (sboExerciserEnable)</item><item>Byte2-3=PreAlarmMinutes (snuExerciserPrealarm)</item><item>Byte4-5=RunTimeMinutes (snuExerciserRunTime)</item><item>Byte6-7=StartDayOfMonth 1-31 (snuExerciserStartDate)</item><item>Byte8-9=StartHour 0-23 (snuExerciserStartHour)</item><item>Byte10-11=RepeatIntervalDays (snuExerciserRepeatInterval)</item></list></remarks>
    public class GSC400GenExerProcessor : SchProcessor
    {
        #region Constructor
        public GSC400GenExerProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }
        #endregion

        public override Tuple<byte[], byte[]> GetLowLevelData(List<SettingSchedulerItem> Schedulers)
        {
            // An empty list leaves every word 0, which turns the exerciser off.
            var arr = new byte[NumberOfSchedulerUnits * ItemDataSize];
            // The single unit holds the first item; the allotment check blocks a second one.
            if (Schedulers != null && Schedulers.Count > 0)
            {
                var Item = Schedulers[0];
                SetWord(arr, 0, 1);
                SetWord(arr, 2, Item.PreAlarmTime);
                SetWord(arr, 4, Item.DurationMinutes);
                SetWord(arr, 6, Item.StartDate.Value.Day);
                SetWord(arr, 8, Item.StartTimeMinutes / MiscConstants.MinutesPerHour);
                SetWord(arr, 10, ProcessorLib.ConvertIntervalToDays(Item));
            }
            return new Tuple<byte[], byte[]>(arr, null);
        }

        public override List<SettingSchedulerItem> Update(byte[] Data)
        {
            var Schedulers = new List<SettingSchedulerItem>();
            int PreAlarm = Word(Data, 2);
            int Duration = Word(Data, 4);
            int Day = Word(Data, 6);
            int Hour = Word(Data, 8);
            int Interval = Word(Data, 10);
            // Off, or values that no exerciser holds: no item.
            if (Word(Data, 0) != 1 || Day < 1 || Day > 31 || Hour > 23 || Interval < 1 || Duration > Config.DurationMax)
                return Schedulers;

            int StartTime = Hour * MiscConstants.MinutesPerHour;
            // Only the day of the month is stored. An item may start from its ValidStartDate up
            // to its ValidEndDate a month later, where that day occurs once; a month too short
            // for it gives its last day.
            var Range = new SettingSchedulerItem(Config, Parent, Time, StartTime, Duration);
            var Dates = Enumerable.Range(0, 31).Select(i => Range.ValidStartDate.Value.AddDays(i))
                .Where(d => d <= Range.ValidEndDate.Value);
            DateTime StartDate = Dates.Where(d => d.Day <= Day).OrderBy(d => Day - d.Day).First();

            Schedulers.Add(ProcessorLib.CreateExerciserItem(Config, Parent, Time, StartTime, Duration, Interval, StartDate, PreAlarm));
            return Schedulers;
        }

        private static int Word(byte[] Data, int Index) => Data[Index] + (Data[Index + 1] * 256);

        private static void SetWord(byte[] Data, int Index, int Value)
        {
            Data[Index] = Numbers.GetLowByte(Value);
            Data[Index + 1] = Numbers.GetHighByte(Value);
        }
    }
}
