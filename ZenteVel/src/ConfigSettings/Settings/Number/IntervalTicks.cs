using System;

namespace ZenteVel.ConfigSettings.Settings.Number
{
    public static class IntervalTicks
    {   // These function is used for settings that can have tick marks that are used as a position indicator.
        // Example is an analog gauge that can show a value based on the height of a tick.
        
        public static int GetNumberOfMmiTicks(ref MmiEntry[] MmiEntries)
        {
            // Ticks are counted across all entries in order, so the total is the sum of each
            // entry's (Max - Min) / Increment + 1.
            int numOfTicks = 0;

            // A null entry array counts as zero ticks rather than failing.
            if (MmiEntries == null)
                return 0;

            for (int i = 0; i < MmiEntries.Length; i++)
                numOfTicks += GetNumOfTicksInMmiEntry(ref MmiEntries[i]);

            return numOfTicks;
        }
        // This function takes a user visible tick number and converts to a value as defined by the min/max/incr spec
        public static decimal GetValueFromTick(int tick, ref MmiEntry[] MmiEntries)
        {
            int currenttick = tick;

            // Any tick at or below zero clamps to the first entry's Min; MmiEntries is not
            // null-checked here, so it must hold at least one entry.
            if (tick <= 0)
                return MmiEntries[0].Min;

            // Ticks at or past the total clamp to the last entry's Max.
            if (tick >= GetNumberOfMmiTicks(ref MmiEntries))
                return MmiEntries[(MmiEntries.Length - 1)].Max;

            // Go through MmiEntries looking for the set which contains tick number
            for (int i = 0; i < MmiEntries.GetLength(0); i++)
            {
                // Ticks are 1-based within an entry: with Min 0 and Increment 5, tick 1 gives 0
                // and tick 3 gives 10.
                int n = GetNumOfTicksInMmiEntry(ref MmiEntries[i]);
                if (currenttick <= n)
                    return (((currenttick - 1) * MmiEntries[i].Increment) + MmiEntries[i].Min);
                else
                    currenttick -= n;
            }
            // Reached only if the entry tick counts disagree with the total computed above.
            throw new Exception("GetValueFromTick of SetNumUtility.");
        }

        // This function takes a value as input and returns a "tick mark relative to 0 for drawing an indicator"
        public static bool GetTickFromValue(decimal value, ref MmiEntry[] MmiEntries, out int Ticks)
        {
            int num = 0;
            bool b = true;

            // On every early exit Ticks is still set, so a caller can clamp the indicator even
            // when false is returned.
            if ((MmiEntries == null))
            {
                Ticks = 0;
                return false;
            }
            else if (value < MmiEntries[0].Min)
            {
                Ticks = 0;
                return false;
            }
            else if (value > MmiEntries[MmiEntries.Length - 1].Max)
            {
                // Above the last Max, the indicator pins to the final tick and the call still
                // reports failure.
                Ticks = GetNumberOfMmiTicks(ref MmiEntries);
                return false;
            }

            for (int i = 0; i < MmiEntries.Length; i++)
            {
                // Entries are assumed to be in ascending order, since the first entry whose Max
                // covers the value is the one used.
                if (value <= MmiEntries[i].Max)
                {
                    int Tix;
                    if (!GetNumOfTicksInMmiEntry(value, ref MmiEntries[i], out Tix))
                        b = false;
                    // Ticks from all earlier entries are added to the position within this one.
                    num += Tix;
                    Ticks = num;
                    return b;
                }
                num += GetNumOfTicksInMmiEntry(ref MmiEntries[i]);
            }
            throw new Exception("GetTickFromValue of SetNumUtility.");
        }

        // This function returns the tick in an Mmi entry if the value is ON a tick.
        private static bool GetNumOfTicksInMmiEntry(decimal value, ref MmiEntry sMmiEntry, out int Ticks)
        {
            if (value < sMmiEntry.Min)
            {
                Ticks = 0;
                return false;
            }
            else if (value > sMmiEntry.Max)
            {
                Ticks = GetNumOfTicksInMmiEntry(ref sMmiEntry);
                return false;
            }

            decimal pvalue = value - sMmiEntry.Min;
            // The tick is truncated, so an off-tick value rounds down: Min 0, Increment 5 and
            // value 7 give 7/5 + 1 = 2.4, so tick 2.
            decimal dtmp = Math.Truncate(pvalue / sMmiEntry.Increment + decimal.One);
            Ticks = Convert.ToInt32(dtmp);
            // A nonzero remainder means the value sits between ticks, so the tick is still given
            // but false is returned.
            if ((pvalue % sMmiEntry.Increment) > 0) // This should never be less than 0, but if for some reason it is, ignore it.  This would happen if the Mmi Entry had the minimum > the max
                return false;
            else
                return true;
        }

        private static int GetNumOfTicksInMmiEntry(ref MmiEntry sMmiEntry)
        {
            // An Increment of zero throws here. With Min 0, Max 100 and Increment 10 there are 11
            // ticks.
            return Convert.ToInt32((sMmiEntry.Max - sMmiEntry.Min) / sMmiEntry.Increment + decimal.One);
        }
    }
}
