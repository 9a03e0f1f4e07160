using ZalnoRix;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Shared logic for weekly schedules; subclasses supply the slot parser, the slot writer and
    /// the unused-slot marker.
    /// </summary>
    public abstract class WeeklySchProcessor : SchProcessor
    {
        #region Constructor
        public WeeklySchProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }

        #endregion
        #region Abstract

        protected abstract List<Tuple<int, int, int, int>> CreateTuple(Byte[] Data);
        protected abstract Func<SettingSchedulerItem, byte[]> GetProcessor();
        protected abstract Action<byte[], int> GetDisabler();
        #endregion

        public override Tuple<byte[], byte[]> GetLowLevelData(List<SettingSchedulerItem> Schedulers)
        {
            // A weekly schedule uses only the first buffer; the second is always null.
            return new Tuple<byte[], byte[]>(
                GetLowLevelData_WeekSch(Schedulers),
                null);
        }

        public override List<SettingSchedulerItem> Update(byte[] Data)
        {
            return Update_TgAndTgProWeekSch(Data);
        }

        /// <summary>
        /// Create a byte[] of raw data from the Scheduler items for the TG and TgPro weekly scheduler.
        /// </summary>
        /// <param name="Schedulers">The scheduler items to convert.</param>
        /// <remarks>TG Scheduler Item<list type="bullet"><item>Byte0=Day 0=Sunday 7=Unused</item><item>Byte2=StartMinutesLow</item><item>Byte3=StartMinutesHigh</item><item>Byte4=DurationMinutesLow</item><item>Byte5=DurationMinutesHigh</item><item>Byte6=Unused</item><item>Byte7=Unused</item></list></remarks>
        /// <remarks>TG Pro Scheduler Item<list type="bullet"><item>Byte0=Day 1=Monday 7=Sunday 0=Unused</item><item>Byte1=StartHours in 12 hour format</item><item>Byte2=Zero</item><item>Byte3=StartMinutes</item><item>Byte4=Zero</item><item>Byte5=AM/PM 0=AM 1=PM</item><item>Byte6=DurationMinutesLow</item><item>Byte7=DurationMinutesHigh</item></list></remarks>
        private byte[] GetLowLevelData_WeekSch(List<SettingSchedulerItem> Schedulers)
        {
            // The buffer always has NumberOfSchedulerUnits slots, filled from the start and padded
            // with disabled slots.
            var arr = new byte[NumberOfSchedulerUnits * ItemDataSize];
            int counter = 0;
            if (Schedulers != null)
            {
                byte[] tmp;
                // Loop through the list
                foreach (SettingSchedulerItem s in Schedulers)
                {
                    // And generate the low level data byte array.
                    tmp = GetProcessor().Invoke(s);
                    // This throws if the items need more slots than NumberOfSchedulerUnits, for
                    // example a daily item (7 slots) plus more.
                    Array.Copy(tmp, 0, arr, counter, tmp.Length);
                    counter += tmp.Length;
                }
            }
            // Now disable the rest of the scheduler.
            if (counter < arr.Length)
            {
                // Only the first byte of each leftover slot is set; the other bytes stay 0 from
                // the new array.
                for (; counter < arr.Length; counter += ItemDataSize)
                {
                    GetDisabler().Invoke(arr, counter);
                }
            }
            return arr;
        }
        /// <summary>
        /// Create scheduler items for the TG and TgPro Weekly Scheduler
        /// </summary>
        /// <param name="Data">The low level data to process.</param>
        /// <remarks>TG Scheduler Item<list type="bullet"><item>Byte0=Day 0=Sunday 7=Unused</item><item>Byte2=StartMinutesLow</item><item>Byte3=StartMinutesHigh</item><item>Byte4=DurationMinutesLow</item><item>Byte5=DurationMinutesHigh</item><item>Byte6=Unused</item><item>Byte7=Unused</item></list></remarks>
        /// <remarks>TG Pro Scheduler Item<list type="bullet"><item>Byte0=Day 1=Monday 7=Sunday 0=Unused</item><item>Byte1=StartHours in 12 hour format</item><item>Byte2=Zero</item><item>Byte3=StartMinutes</item><item>Byte4=Zero</item><item>Byte5=AM/PM 0=AM 1=PM</item><item>Byte6=DurationMinutesLow</item><item>Byte7=DurationMinutesHigh</item></list></remarks>
        private List<SettingSchedulerItem> Update_TgAndTgProWeekSch(Byte[] Data)
        {
            var Schedulers = new List<SettingSchedulerItem>();
            var list = CreateTuple(Data);
            // Distinct relies on Tuple value equality, so identical slots on the same day collapse
            // into one before grouping.
            list = new List<Tuple<int, int, int, int>>(list.Distinct());

            int[] DayOffset = null;
            // Items are grouped by start time and duration; options are not compared, so the first
            // slot's options apply to the whole group.
            while (list.Count > 0)
            {
                var TmpList = new List<Tuple<int, int, int, int>>();
                if (list.Count > 1)
                {
                    // Get all the items that have the same start time and duration
                    TmpList.Add(list[0]);
                    for (int i = 1; i < list.Count; i++)
                    {
                        if (list[i].Item2 == list[0].Item2
                            && list[i].Item3 == list[0].Item3) TmpList.Add(list[i]);
                    }
                }
                else
                {
                    TmpList.Add(list[0]);
                }

                DayOffset = null;
                // Seven matching slots are rebuilt as one daily item with no day list; any other
                // count keeps its explicit days.
                if (TmpList.Count != 7)
                {
                    // We have to create a list of all the days of the week in the scheduler that 
                    // match the start time and duration.
                    DayOffset = new int[TmpList.Count];
                    for (int i = 0; i < DayOffset.Length; i++)
                    {
                        // Just copy over the day of week since its hour/minutes and 
                        // duration are the same we are retaining if the scheduler is daily or not
                        DayOffset[i] = TmpList[i].Item1;
                    }
                }

                var TmpSch = new SettingSchedulerItem(Config, Parent, Time,
                    TmpList[0].Item2, TmpList[0].Item3,
                    (TmpList.Count == 7 || TmpList[0].Item1 == 7), DayOffset);
                TmpSch.SelectedOptions = (SchedulerOptions)TmpList[0].Item4;
                Schedulers.Add(TmpSch);

                // Remove all the items
                foreach (var tmp in TmpList) list.Remove(tmp);
            }
            return Schedulers;
        }
    }
}
