using ZenteVel.Utility;
using System;
using System.Collections.Generic;
namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Reads and writes the 12-hour clock layout: day 1=Monday through 7=Sunday, hour 1-12,
    /// minutes, an AM/PM flag and a two-byte duration; a zero day byte marks an unused slot.
    /// </summary>
    public class TgProWeekSchProcessor : WeeklySchProcessor
    {
        #region Constructor
        public TgProWeekSchProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }
        #endregion
        protected override List<Tuple<int, int, int, int>> CreateTuple(Byte[] Data)
        {
            return CreateTgProSchTuple(Data);
        }

        protected override Func<SettingSchedulerItem, byte[]> GetProcessor() => GetTgProSchedulerMemory;

        /// <summary>
        /// Unused slots get day byte 0, which the reader rejects because it accepts only days 1 to
        /// 7.
        /// </summary>
        protected override Action<byte[], int> GetDisabler() => (Byte[] array, int arrayloc) => { array[arrayloc] = 0; };

        #region TgPro
        /// <summary>
        /// Create a list of Tuples with information to make a Scheduler Item.
        /// </summary>
        /// <param name="Data">The low level data to process.</param>
        /// <remarks><list type="number"><item><term>Day</term><description>Byte 0, values 1-7.</description></item><item><term>Hour Start</term><description>Byte 1.</description></item><item><term>Minute Start</term><description>Byte 3.</description></item><item><term>AM PM</term><description>Byte 5.</description></item><item><term>Duration</term><description>Bytes 6 and 7.</description></item></list></remarks>
        private List<Tuple<int, int, int, int>> CreateTgProSchTuple(Byte[] Data)
        {
            var list = new List<Tuple<int, int, int, int>>(NumberOfSchedulerUnits);
            Tuple<int, int, int, int> SchTuple;
            // The step assumes Data.Length is a multiple of ItemDataSize and that ItemDataSize is
            // at least 8, since bytes up to i + 7 are read.
            for (int i = 0; i < Data.Length; i += ItemDataSize)
            {
                // Day 1-7,  Hour 1-12,  Minutes 0-59,  AM/PM
                var day = Data[i];
                var hour = Data[i + 1]; //1
                var minutes = Data[i + 3]; // 3
                var AmPm = Data[i + 5]; // 5
                // Slots failing any range check are skipped rather than reported, so disabled or
                // corrupt slots simply drop out of the result.
                if (day != 0 && day <= 7 && hour != 0 && hour <= 12 && minutes <= 59 && AmPm <= 1)
                {
                    // Little-endian duration: bytes 0x2C, 0x01 give 44 + 1 * 256 = 300 minutes.
                    var duration = Data[i + 6] + (Data[i + 7] * 256);
                    if (duration <= Config.DurationMax)
                    {
                        SchTuple = new Tuple<int, int, int, int>(
                            ConvertTgProDayToSchDay(day),
                            ProcessorLib.ConvertTgProHrMinAmPmToMinutes(hour, minutes, AmPm == 1),
                            duration, 0);
                        list.Add(SchTuple);
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Convert TgPro Day number to the Scheduler classes day number. TgPro has Sunday 7 and Monday 1
        /// </summary>
        /// <param name="TgProDay">The number of the day to convert.</param>
        private static int ConvertTgProDayToSchDay(Byte TgProDay)
        {
            // Out-of-range input maps to 7, which is outside the scheduler's 0-6 day range.
            if (TgProDay == 0 || TgProDay > 7) return 7;
            // Sunday is 7 here but 0 in the scheduler; Monday to Saturday (1-6) match in both.
            if (TgProDay == 7) return 0;
            return TgProDay;
        }
        /// <summary>
        /// Creates a byte[] with the day, start hour/minutes and duration data for TgPro.
        /// </summary>
        /// <param name="Item">The scheduler item to convert.</param>
        private byte[] GetTgProSchedulerMemory(SettingSchedulerItem Item)
        {
            byte[] retval;
            var Time = new Time12h(Item.StartTimeMinutes);
            if (Item.IsDaily)
            {
                // A daily item expands to one slot per day, using scheduler days 0-6 converted to
                // this format's numbering.
                retval = new byte[7 * ItemDataSize];
                for (int i = 0; i < retval.Length; i += ItemDataSize)
                {
                    TgProSchItem(Time, Item.DurationMinutes,
                        ConvertSchDayToTgProDay(i / ItemDataSize)
                        ).CopyTo(retval, i);
                }
            }
            else
            {
                var NoOfDays = Item.NumberOfDaysSelectedInWeek();
                var Days = Item.DaysOfWeekToArray();

                // The buffer holds exactly one slot per selected day, so DaysOfWeekToArray must
                // return at least NumberOfDaysSelectedInWeek entries.
                retval = new byte[NoOfDays * ItemDataSize];

                for (int i = 0; i < retval.Length; i += ItemDataSize)
                {
                    TgProSchItem(Time, Item.DurationMinutes,
                        ConvertSchDayToTgProDay(Days[i / ItemDataSize]))
                        .CopyTo(retval, i);
                }
            }

            return retval;
        }
        /// <summary>
        /// Creates a TgPro scheduler item array.
        /// </summary>
        /// <param name="Time">The start time in 12 hour format.</param>
        /// <param name="Duration">The duration in minutes.</param>
        /// <param name="DayOfWeek">Day of week 1=Monday</param>
        private static byte[] TgProSchItem(Time12h Time, Int32 Duration, Byte DayOfWeek) =>
            new byte[]{
                DayOfWeek, (byte) Time.Hours,0, //0
                (byte)Time.Minutes, 0, // 3
                (byte) (Time.IsPM ? 1 : 0), // 5
                Numbers.GetLowByte(Duration), // 6
                Numbers.GetHighByte(Duration) // 7
            };
        /// <summary>
        /// Convert Scheduler Day of Week to TgPro Day of Week. TgPro has Sun 7, Mon 1.
        /// </summary>
        /// <param name="SchDay">The scheduler day of week, 0=Sunday.</param>
        private static Byte ConvertSchDayToTgProDay(int SchDay)
        {
            // Values above 6 return 0, the unused-slot marker, so they are dropped when read back.
            if (SchDay > 6) return 0;
            if (SchDay == 0) return 7;
            return (Byte)SchDay;
        }
        #endregion
    }
}
