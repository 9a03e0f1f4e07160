using ZenteVel.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// The TgPro slot with a ninth byte that makes the slot run every day, so a daily item takes
    /// one slot and a weekly item one slot per selected day.
    /// </summary>
    /// <remarks>TG Pro Hybrid Scheduler Item<list type="bullet"><item>Byte0=Day 1=Monday 7=Sunday, 0 in a daily slot; 0 with Byte8=0 marks an unused slot</item><item>Byte1=StartHours in 12 hour format</item><item>Byte2=Zero</item><item>Byte3=StartMinutes</item><item>Byte4=Zero</item><item>Byte5=AM/PM 0=AM 1=PM</item><item>Byte6=DurationMinutesLow</item><item>Byte7=DurationMinutesHigh</item><item>Byte8=1 Daily, 0 the day in Byte0</item></list></remarks>
    public class TgProHybridWeekSchProcessor : WeeklySchProcessor
    {
        /// <summary>
        /// The day value that WeeklySchProcessor.Update builds a daily item from.
        /// </summary>
        private const int EveryDay = 7;

        #region Constructor
        public TgProHybridWeekSchProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }
        #endregion

        protected override List<Tuple<int, int, int, int>> CreateTuple(Byte[] Data)
        {
            var list = new List<Tuple<int, int, int, int>>(NumberOfSchedulerUnits);
            for (int i = 0; i < Data.Length; i += ItemDataSize)
            {
                var day = Data[i];
                var hour = Data[i + 1];
                var minutes = Data[i + 3];
                var AmPm = Data[i + 5];
                var duration = Data[i + 6] + (Data[i + 7] * 256);
                var daily = Data[i + 8];
                // A daily slot has day 0, a one-day slot day 1-7; other slots are unused or
                // corrupt and drop out, as in the TgPro reader.
                bool DayOk = daily == 1 ? day == 0 : (daily == 0 && day != 0 && day <= 7);
                if (DayOk && hour != 0 && hour <= 12 && minutes <= 59 && AmPm <= 1 && duration <= Config.DurationMax)
                {
                    list.Add(new Tuple<int, int, int, int>(
                        daily == 1 ? EveryDay : (day == 7 ? 0 : day),
                        ProcessorLib.ConvertTgProHrMinAmPmToMinutes(hour, minutes, AmPm == 1),
                        duration, 0));
                }
            }
            // A one-day slot with the start and duration of a daily slot is covered by it, and
            // would otherwise be grouped with it into an item with day 7.
            var Daily = list.Where(t => t.Item1 == EveryDay).ToList();
            list.RemoveAll(t => t.Item1 != EveryDay && Daily.Any(d => d.Item2 == t.Item2 && d.Item3 == t.Item3));
            return list;
        }

        protected override Func<SettingSchedulerItem, byte[]> GetProcessor() => GetHybridSchedulerMemory;

        /// <summary>
        /// Unused slots get day 0 and, from the new array, daily flag 0.
        /// </summary>
        protected override Action<byte[], int> GetDisabler() => (Byte[] array, int arrayloc) => { array[arrayloc] = 0; };

        /// <summary>
        /// One daily slot for a daily item, else one slot per selected day.
        /// </summary>
        /// <param name="Item">The scheduler item to convert.</param>
        private byte[] GetHybridSchedulerMemory(SettingSchedulerItem Item)
        {
            var Start = new Time12h(Item.StartTimeMinutes);
            if (Item.IsDaily) return HybridSchItem(Start, Item.DurationMinutes, 0, true);

            var Days = Item.DaysOfWeekToArray();
            var retval = new byte[Days.Length * ItemDataSize];
            for (int i = 0; i < Days.Length; i++)
            {
                // Scheduler Sunday is 0, TgPro Sunday 7; Monday to Saturday match.
                HybridSchItem(Start, Item.DurationMinutes, (Byte)(Days[i] == 0 ? 7 : Days[i]), false)
                    .CopyTo(retval, i * ItemDataSize);
            }
            return retval;
        }

        private static byte[] HybridSchItem(Time12h Start, Int32 Duration, Byte DayOfWeek, bool IsDaily) =>
            new byte[]{
                DayOfWeek, (byte) Start.Hours, 0, // 0
                (byte)Start.Minutes, 0, // 3
                (byte) (Start.IsPM ? 1 : 0), // 5
                Numbers.GetLowByte(Duration), // 6
                Numbers.GetHighByte(Duration), // 7
                (byte) (IsDaily ? 1 : 0) // 8
            };
    }
}
