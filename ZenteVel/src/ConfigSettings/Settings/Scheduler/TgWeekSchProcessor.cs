/*
 * Converts between scheduler items and the classic TG weekly scheduler memory. Each record of
 * ItemDataSize bytes holds a day byte (0 Sunday to 6 Saturday), a start-minute word in bytes 2-3
 * and a duration word in bytes 4-5. Encoding writes one record per day the item covers. Decoding
 * splits the buffer into records, keeps those that pass validation and returns them as (day,
 * start, duration, options) tuples, with options left at 0.
 */
using ZenteVel.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    public class TgWeekSchProcessor : WeeklySchProcessor
    {
        #region Constructor
        public TgWeekSchProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }
        #endregion

        protected override List<Tuple<int, int, int, int>> CreateTuple(Byte[] Data)
        {
            var list = new List<Tuple<int, int, int, int>>(NumberOfSchedulerUnits);

            for (int i = 0; i < Data.Length; i += ItemDataSize)
            {
                // Each record is copied out on its own so the virtual validator, which a subclass
                // can extend to check bytes 6 and 7, sees only that record; a null result marks a
                // rejected record, such as a slot the disabler filled.
                Tuple<int, int, int, int> SchTuple = GetStandardDataForScheduleItem(Data.Skip(i).Take(ItemDataSize).ToArray());
                if (SchTuple != null) list.Add(SchTuple);
            }
            return list;
        }

        protected override Func<SettingSchedulerItem, byte[]> GetProcessor() => GetTgSchedulerMemory;

        /// <summary>
        /// Unused slots get day byte 7, which GetStandardDataForScheduleItem rejects because it
        /// only accepts 0-6, so disabled slots never come back as items.
        /// </summary>
        protected override Action<byte[], int> GetDisabler() => (Byte[] array, int arrayloc) => { array[arrayloc] = 7; };

        /// <summary>
        /// Create the low level data byte[] for the classic TG scheduler.
        /// </summary>
        /// <param name="Item">The scheduler item to convert.</param>
        private byte[] GetTgSchedulerMemory(SettingSchedulerItem Item)
        {
            byte[] retval;
            if (Item.IsDaily)
            {
                retval = new byte[7 * ItemDataSize];
                for (int i = 0; i < retval.Length; i += ItemDataSize)
                {
                    // A daily item expands to seven records, with the day taken from the record
                    // index: 0 for the first record through 6 for the last.
                    GetMemoryForSchedulerItem((Byte)(i / ItemDataSize),
                        Item.StartTimeMinutes, Item.DurationMinutes, Item.SelectedOptions).CopyTo(retval, i);
                }
            } else
            {
                var NoOfDays = Item.NumberOfDaysSelectedInWeek();
                var Days = Item.DaysOfWeekToArray();
                var RetvalLength = NoOfDays * ItemDataSize;
                retval = new byte[RetvalLength];

                // A non-daily item writes one record per entry of Days, so the buffer is NoOfDays
                // records long.
                for (int i = 0; i < RetvalLength; i += ItemDataSize)
                {
                    GetMemoryForSchedulerItem(Days[i / ItemDataSize],
                        Item.StartTimeMinutes, Item.DurationMinutes, Item.SelectedOptions).CopyTo(retval, i);
                }
            }
            return retval;
        }
        protected virtual byte[] GetMemoryForSchedulerItem(Byte DayOfWeek, Int32 StartTimeInMinutes, Int32 DurationInMinutes, SchedulerOptions Options)
        {
            // The new array starts zeroed, so byte 1 and bytes 6-7 stay 0 unless an override sets
            // them.
            var ItemArray = new byte[ItemDataSize];
            // Store the day of week in the first byte
            ItemArray[0] = DayOfWeek;

            // The third and fourth bytes make up the start time in minutes
            ItemArray[2] = Numbers.GetLowByte(StartTimeInMinutes);
            ItemArray[3] = Numbers.GetHighByte(StartTimeInMinutes);

            // The fifth and sixth hold the DurationInMinutes.
            ItemArray[4] = Numbers.GetLowByte(DurationInMinutes);
            ItemArray[5] = Numbers.GetHighByte(DurationInMinutes);
            //ItemArray[6] and ItemArray[7] are unused.
            return ItemArray;
        }
        protected virtual Tuple<int, int, int, int> GetStandardDataForScheduleItem(Byte[] Data)
        {
            bool DataError = false;
            // Days of the week 0-Sun, 6-Sat
            Tuple<int, int, int, int> item = null;
            if (Data[0] > 6) DataError = true;

            // StartTime word
            var StTime = Data[2] + (Data[3] * 256);
            // The start word is low + high * 256; for example, bytes 2=134 and 3=1 give 390, which
            // is 6:30. It must be below MinutesPerDay.
            if (StTime >= MiscConstants.MinutesPerDay) DataError = true;
            // Duration word
            var Duration = Data[4] + (Data[5] * 256);
            // Durations under 10 minutes or longer than MinutesPerDay make the record invalid.
            if (Duration < 10 || Duration > MiscConstants.MinutesPerDay) DataError = true;

            if (!DataError)
            {
                // The fourth value is the options field, always 0 here; the options subclass
                // replaces it with byte 6.
                item = new Tuple<int, int, int, int>(
                    (Int32)Data[0], StTime, Duration, 0);
            }
            return item;
        }
    }
}
