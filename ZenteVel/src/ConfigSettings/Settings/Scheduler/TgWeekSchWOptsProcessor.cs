/*
 * Extends the classic TG weekly format with an options byte. When writing, byte 6 becomes 1 if the
 * item has the Resume flag, and byte 7 is kept at 0. When reading, records that pass the base
 * checks are also rejected unless byte 7 is 0 and byte 6 is 0 or 1, and byte 6 is passed on as the
 * tuple's options value.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    public class TgWeekSchWOptsProcessor : TgWeekSchProcessor
    {
        #region Constructor
        public TgWeekSchWOptsProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }
        #endregion
        protected override byte[] GetMemoryForSchedulerItem(Byte DayOfWeek, Int32 StartTimeInMinutes, Int32 DurationInMinutes, SchedulerOptions Options)
        {
            var ItemArray = new byte[ItemDataSize];
            base.GetMemoryForSchedulerItem(DayOfWeek, StartTimeInMinutes, DurationInMinutes, Options).CopyTo(ItemArray, 0);

            if (Options.HasFlag(SchedulerOptions.Resume)) ItemArray[6] = 1;

            ItemArray[7] = 0;
            return ItemArray;
        }

        protected override Tuple<int, int, int, int> GetStandardDataForScheduleItem(Byte[] Data)
        {
            bool DataError = false;
            Tuple<int, int, int, int> SchTuple = base.GetStandardDataForScheduleItem(Data);
            if (SchTuple == null) DataError = true;
            // Any other byte 6 value, or a nonzero byte 7, discards the record just as a failed
            // base check does.
            if (DataError || Data[7] != 0 || (Data[6] != 0 && Data[6] != 1)) DataError = true;
            else SchTuple = new Tuple<int, int, int, int>(SchTuple.Item1, SchTuple.Item2, SchTuple.Item3, (Int32)Data[6]);


            if (DataError) SchTuple = null;

            return SchTuple;
        }
    }
}
