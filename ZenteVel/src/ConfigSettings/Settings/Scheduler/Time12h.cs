using System;
using System.Globalization;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Holds time data in a 12h format
    /// </summary>
    public class Time12h
    {
        int _Hours;
        int _Minutes;
        bool _IsPM;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Hour">Hour (1-12)</param>
        /// <param name="Minutes">Minutes (0-59)</param>
        /// <param name="IsPm">AM (false) or PM (true)</param>
        public Time12h(int Hour, int Minutes, bool IsPm)
        {
            if (Hour < 1 || Hour > 12)
                throw new ArgumentOutOfRangeException("Hour");
            else if (Minutes < 0 || Minutes > 59)
                throw new ArgumentOutOfRangeException("Minutes");
            _Hours = Hour;
            _Minutes = Minutes;
            _IsPM = IsPm;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ElapsedMinutes">
        /// Elapsed time from midnight (0) in minutes.
        /// </param>
        public Time12h(int ElapsedMinutes)
        {
            // Negative values throw, but values of a day or more wrap: 1500 minutes gives 1:00 AM,
            // the same as 60.
            if (ElapsedMinutes < 0)
                throw new ArgumentOutOfRangeException("ElapsedMinutes");

            bool IsPmTmp = false;

            // Retreive the hours from the elapsed minutes
            int Hours = (ElapsedMinutes / MiscConstants.MinutesPerHour) % 24;

            // Minutes past the hour come straight from the remainder, so 1500 % 60 = 0.
            int Minutes = ElapsedMinutes % MiscConstants.MinutesPerHour;

            // Convert the 24h format to 12h
            if (Hours == 0)
                Hours = 12;
            else if (Hours > 11)
            {
                // Hour 12 stays 12 and is still PM, so 720 minutes gives 12:00 PM and 0 gives
                // 12:00 AM.
                if (Hours > 12)
                    Hours -= 12;

                // Set IsPM to true for PM times
                IsPmTmp = true;
            }
            
            // Copy the local variables to the properties
            this.Hours = Hours;
            // Writing through the properties skips the range checks the other constructor makes;
            // the values here are already in range by construction.
            this.Minutes = Minutes;
            this.IsPM = IsPmTmp;

        }

        /// <summary>
        /// Hours (1-12)
        /// </summary>
        public int Hours
        {
            get { return _Hours; }
            set { _Hours = value; }
        }

        /// <summary>
        /// Minutes (0-59)
        /// </summary>
        public int Minutes
        {
            get { return _Minutes; }
            set { _Minutes = value; }
        }

        /// <summary>
        /// AM (false) or PM (true)
        /// </summary>
        public bool IsPM
        {
            get { return _IsPM; }
            set { _IsPM = value; }
        }

        /// <summary>
        /// Returns the time in a 12h format
        /// </summary>
        /// <returns>
        /// Time as a string
        /// </returns>
        public string ConvertToStr()
        {
            // Hours are not padded and minutes are always two digits, so 9 hours 5 minutes gives
            // "9:05 AM".
            return _Hours.ToString(CultureInfo.CurrentCulture) +
                ":" +
                _Minutes.ToString("00", CultureInfo.CurrentCulture) +
                " " +
                (_IsPM ? "PM" : "AM");
        }
    }
}
