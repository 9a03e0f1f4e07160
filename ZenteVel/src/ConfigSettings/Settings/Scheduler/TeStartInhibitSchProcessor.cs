using System;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Daily start-inhibit windows, one slot each. A slot keeps the classic TG words, but as every
    /// window applies to every day, byte 0 is an in-use flag instead of a day.
    /// </summary>
    /// <remarks>TE Start Inhibit Item<list type="bullet"><item>Byte0=1 In use, 0 Unused</item><item>Byte1=Zero</item><item>Byte2=StartMinutesLow</item><item>Byte3=StartMinutesHigh</item><item>Byte4=DurationMinutesLow</item><item>Byte5=DurationMinutesHigh</item></list></remarks>
    public class TeStartInhibitSchProcessor : TgWeekSchProcessor
    {
        /// <summary>
        /// Byte 0 of a slot in use.
        /// </summary>
        private const byte InUse = 1;

        /// <summary>
        /// The day value that WeeklySchProcessor.Update builds a daily item from.
        /// </summary>
        private const int EveryDay = 7;

        #region Constructor
        public TeStartInhibitSchProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }
        #endregion

        /// <summary>
        /// Every item takes one slot, whatever days it holds, since the device runs it daily.
        /// </summary>
        protected override Func<SettingSchedulerItem, byte[]> GetProcessor() =>
            (SettingSchedulerItem Item) => GetMemoryForSchedulerItem(InUse, Item.StartTimeMinutes, Item.DurationMinutes, Item.SelectedOptions);

        /// <summary>
        /// Unused slots get flag 0.
        /// </summary>
        protected override Action<byte[], int> GetDisabler() => (Byte[] array, int arrayloc) => { array[arrayloc] = 0; };

        protected override Tuple<int, int, int, int> GetStandardDataForScheduleItem(Byte[] Data)
        {
            if (Data[0] != InUse) return null;
            // The base checks the start and duration words; the flag 1 passes its day check.
            Tuple<int, int, int, int> SchTuple = base.GetStandardDataForScheduleItem(Data);
            if (SchTuple == null) return null;
            return new Tuple<int, int, int, int>(EveryDay, SchTuple.Item2, SchTuple.Item3, SchTuple.Item4);
        }
    }
}
