using ZenteVel.Utility;
using System;
using System.Collections.Generic;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// The TgPro exerciser: one item with the TgPro start time (12 hour, AM/PM) and duration,
    /// followed by the repeat interval in days, the full start date and the pre-alarm.
    /// </summary>
    /// <remarks>TG Pro Exerciser<list type="bullet"><item>Byte0=Enable 1=On 0=Off</item><item>Byte1=StartHours in 12 hour format</item><item>Byte2=Zero</item><item>Byte3=StartMinutes</item><item>Byte4=Zero</item><item>Byte5=AM/PM 0=AM 1=PM</item><item>Byte6=DurationMinutesLow</item><item>Byte7=DurationMinutesHigh</item><item>Byte8=IntervalDaysLow</item><item>Byte9=IntervalDaysHigh</item><item>Byte10=StartDay 1-31</item><item>Byte11=StartMonth 1-12</item><item>Byte12=StartYearLow</item><item>Byte13=StartYearHigh</item><item>Byte14=PreAlarmMinutes</item></list></remarks>
    public class TgProExerProcessor : SchProcessor
    {
        #region Constructor
        public TgProExerProcessor(int MaxItems, int ItemSize, SchedulerConfig SetConfig, ISchedulerParent SchSet, ICurrentTime CurrentTime) : base(MaxItems, ItemSize, SetConfig, SchSet, CurrentTime)
        {
        }
        #endregion

        public override Tuple<byte[], byte[]> GetLowLevelData(List<SettingSchedulerItem> Schedulers)
        {
            // An empty list leaves the enable byte 0, which turns the exerciser off.
            var arr = new byte[NumberOfSchedulerUnits * ItemDataSize];
            // The single unit holds the first item; the allotment check blocks a second one.
            if (Schedulers != null && Schedulers.Count > 0)
            {
                var Item = Schedulers[0];
                var Start = new Time12h(Item.StartTimeMinutes);
                var Date = Item.StartDate.Value;
                int Interval = ProcessorLib.ConvertIntervalToDays(Item);
                new byte[] {
                    1, (byte)Start.Hours, 0, // 0
                    (byte)Start.Minutes, 0, // 3
                    (byte)(Start.IsPM ? 1 : 0), // 5
                    Numbers.GetLowByte(Item.DurationMinutes), Numbers.GetHighByte(Item.DurationMinutes), // 6
                    Numbers.GetLowByte(Interval), Numbers.GetHighByte(Interval), // 8
                    (byte)Date.Day, (byte)Date.Month, // 10
                    Numbers.GetLowByte(Date.Year), Numbers.GetHighByte(Date.Year), // 12
                    (byte)Item.PreAlarmTime // 14
                }.CopyTo(arr, 0);
            }
            return new Tuple<byte[], byte[]>(arr, null);
        }

        public override List<SettingSchedulerItem> Update(byte[] Data)
        {
            var Schedulers = new List<SettingSchedulerItem>();
            var hour = Data[1];
            var minutes = Data[3];
            var AmPm = Data[5];
            var duration = Data[6] + (Data[7] * 256);
            var interval = Data[8] + (Data[9] * 256);
            var day = Data[10];
            var month = Data[11];
            var year = Data[12] + (Data[13] * 256);
            // Off, or values that no exerciser holds: no item. The ranges are those of the TgPro
            // reader, and the date must exist.
            if (Data[0] != 1 || hour == 0 || hour > 12 || minutes > 59 || AmPm > 1 || duration > Config.DurationMax
                || interval < 1 || month < 1 || month > 12 || year < 1 || year > 9999 || day < 1 || day > DateTime.DaysInMonth(year, month))
                return Schedulers;

            Schedulers.Add(ProcessorLib.CreateExerciserItem(Config, Parent, Time,
                ProcessorLib.ConvertTgProHrMinAmPmToMinutes(hour, minutes, AmPm == 1),
                duration, interval, new DateTime(year, month, day), Data[14]));
            return Schedulers;
        }
    }
}
