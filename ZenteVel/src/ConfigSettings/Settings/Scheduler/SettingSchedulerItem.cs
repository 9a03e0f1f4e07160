using System;
using System.Collections.Generic;
using ZenteVel.GUI;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Scheduler item with limited manipulation
    /// </summary>
    public class SettingSchedulerItem : ViewBase
    {
        /// <summary>
        /// Configuration data
        /// </summary>
        readonly SchedulerConfig _Config;

        /// <summary>
        /// Scheduler
        /// </summary>
        readonly ISchedulerParent _Parent;

        /// <summary>
        /// Current time
        /// </summary>
        readonly ICurrentTime _Time;

        /// <summary>
        /// Set the initial start time to 9 AM
        /// </summary>
        int _StartTime = 9 * MiscConstants.MinutesPerHour;

        /// <summary>
        /// Pre-alarm time for AZ-120 sound/vibrate alarm at port
        /// </summary>
        int _PreAlarmTime = 5;

        /// <summary>
        /// Set the initial duration to 1 hour.
        /// </summary>
        int _Duration = MiscConstants.MinutesPerHour;

        /// <summary>
        /// Is daily type?
        /// </summary>
        bool _IsDaily = false;

        /// <summary>
        /// Is weekly type?
        /// </summary>
        bool _IsWeekly = true;

        /// <summary>
        /// Interval for daily execution
        /// </summary>
        int _DailyInterval = 1;

        /// <summary>
        /// Interval for weekly execution
        /// </summary>
        int _WeeklyInterval = 1;
        
        /// <summary>
        /// Sunday selected?
        /// </summary>
        bool _IsSundaySelected;

        /// <summary>
        /// Monday selected?
        /// </summary>
        bool _IsMondaySelected;

        /// <summary>
        /// Tuesday selected?
        /// </summary>
        bool _IsTuesdaySelected;

        /// <summary>
        /// Wednesday selected?
        /// </summary>
        bool _IsWednesdaySelected;

        /// <summary>
        /// Thursday selected?
        /// </summary>
        bool _IsThursdaySelected;

        /// <summary>
        /// Friday selected?
        /// </summary>
        bool _IsFridaySelected;

        /// <summary>
        /// Saturday selected?
        /// </summary>
        bool _IsSaturdaySelected;

        /// <summary>
        /// Start date
        /// </summary>
        DateTime? _StartDate = null;

        /// <summary>
        /// Scheduler options enabled
        /// </summary>
        SchedulerOptions _OptionsEnabled;

        /// <summary>
        /// Remove from the scheduler command
        /// </summary>
        readonly Command _CDeleteSchedulerItem;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ConfigData">Scheduler configuration settings</param>
        /// <param name="Parent">Scheduler is the parent</param>
        /// <param name="Time">Current time</param>
        public SettingSchedulerItem(SchedulerConfig ConfigData, ISchedulerParent Parent, ICurrentTime Time)
        {
            // Fields are set before the start date is validated, because ValidStartDate reads
            // _Time and _StartTime.
            _Config = ConfigData;
            _Parent = Parent;
            _Time = Time;
            _CDeleteSchedulerItem = new Command(CmdDeleteSchedulerItem, true);

            // Validate the start date if configured to do so
            if (_Config.IsIntervalType)
                _StartDate = ValidStartDate;

            // With the weekly view turned off the item is forced to daily. This goes through the
            // IsDaily setter, so it also clears weekly and calls _Parent.ItemUpdate while the item
            // is still being built.
            if (!_Config.IsWeeklyViewEnabled)
                IsDaily = true;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ConfigData">Scheduler configuration settings</param>
        /// <param name="Parent">Scheduler is the parent</param>
        /// <param name="Time">Current time</param>
        /// <param name="StartTime">Starting time in minutes from midnight</param>
        /// <param name="Duration">Duration in minutes</param>
        /// <param name="IsDaily">Daily (true) or weekly (false)</param>
        /// <param name="SelectedDaysOfWeek">
        /// Days of week selected
        /// Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday
        /// Valid only if IsDaily is false
        /// </param>
        /// <param name="Interval">Daily or weekly interval</param>
        /// <param name="StartDate">Start date</param>
        /// <remarks>Valid is true and all fields are verified</remarks>
        public SettingSchedulerItem(SchedulerConfig ConfigData, ISchedulerParent Parent, ICurrentTime Time,
            int StartTime, int Duration, bool IsDaily, string SelectedDaysOfWeek, int Interval, string StartDate)
            : this(ConfigData, Parent, Time)
        {
            // Start time and duration are stored as given, with no rounding or range checks.
            _StartTime = StartTime;
            _Duration = Duration;
            // An interval below 1 is raised to 1, but there is no upper bound here, unlike the
            // interval setters which clamp to the config maximum.
            if (Interval < 1)
                Interval = 1;
            if (IsDaily)
            {
                _IsDaily = true;
                _IsWeekly = false;
                _DailyInterval = Interval;
            }
            else
            {
                // Days are selected through the public setters, so each selected day runs
                // ValidateStartDate and calls _Parent.ItemUpdate.
                _WeeklyInterval = Interval;
                SelectDaysOfWeek(SelectedDaysOfWeek);
            }
            if (StartDate != null)
            {
                // A stored date replaces the default start date, and is then pulled into the
                // allowed range and onto a selected weekday.
                _StartDate = _Time.Parse(StartDate);
                ValidateStartDate();
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ConfigData">Scheduler configuration settings</param>
        /// <param name="Parent">Scheduler is the parent</param>
        /// <param name="Time">Current time</param>
        /// <param name="StartTime">Starting time in minutes from midnight</param>
        /// <param name="Duration">Duration in minutes</param>
        /// <param name="IsDaily">Daily (true) or weekly (false)</param>
        /// <param name="SelectedDaysOfWeek">
        /// Days of week selected. Sunday = 0.
        /// Valid only if IsDaily is false
        /// </param>
        /// <param name="Interval">Daily or weekly interval</param>
        /// <param name="StartDate">Start date</param>
        /// <remarks>Valid is true and all fields are verified</remarks>
        public SettingSchedulerItem(SchedulerConfig ConfigData, ISchedulerParent Parent, ICurrentTime Time,
            int StartTime, int Duration, bool IsDaily, int[] SelectedDaysOfWeek, int Interval, DateTime StartDate)
            : this(ConfigData, Parent, Time)
        {
            // This overload always uses the given start date, and a start date is never left null.
            _StartTime = StartTime;
            _Duration = Duration;
            if (Interval < 1)
                Interval = 1;
            if (IsDaily)
            {
                _IsDaily = true;
                _IsWeekly = false;
                _DailyInterval = Interval;
            }
            else
            {
                _WeeklyInterval = Interval;
                SelectDaysOfWeek(SelectedDaysOfWeek);
            }
            _StartDate = StartDate;
            ValidateStartDate();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ConfigData">Scheduler configuration settings</param>
        /// <param name="Parent">Scheduler is the parent</param>
        /// <param name="Time">Current time</param>
        /// <param name="StartTime">Starting time in minutes from midnight</param>
        /// <param name="Duration">Duration in minutes</param>
        /// <param name="IsDaily">Daily (true) or weekly (false)</param>
        /// <param name="SelectedDaysOfWeek">
        /// Days of week selected. Sunday = 0.
        /// Valid only if IsDaily is false
        /// </param>
        /// <remarks>Valid is true and all fields are verified</remarks>
        public SettingSchedulerItem(SchedulerConfig ConfigData, ISchedulerParent Parent, ICurrentTime Time,
            int StartTime, int Duration, bool IsDaily, int[] SelectedDaysOfWeek)
            : this(ConfigData, Parent, Time)
        {
            // The interval keeps its default of 1 and the start date keeps the value from the base
            // constructor.
            _StartTime = StartTime;
            _Duration = Duration;
            if (IsDaily)
            {
                _IsDaily = true;
                _IsWeekly = false;
            }
            else
            {
                SelectDaysOfWeek(SelectedDaysOfWeek);
            }
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ConfigData">Scheduler configuration settings</param>
        /// <param name="Parent">Scheduler is the parent</param>
        /// <param name="Time">Current time</param>
        /// <param name="StartTime">Starting time in minutes from midnight</param>
        /// <param name="Duration">Duration in minutes</param>
        /// <remarks>Valid is true and all fields are verified</remarks>
        public SettingSchedulerItem(SchedulerConfig ConfigData, ISchedulerParent Parent, ICurrentTime Time,
            int StartTime, int Duration)
            : this(ConfigData, Parent, Time)
        {
            _StartTime = StartTime;
            _Duration = Duration;
        }

        /// <summary>
        /// Configuration data
        /// </summary>
        public SchedulerConfig Config
        {
            get { return _Config; }
        }

        /// <summary>
        /// Start time (12h)
        /// </summary>
        public string StartTime
        {
            // Totals of a day or more wrap inside Time12h, so the text shows only the time of day.
            get { return new Time12h(_StartTime).ConvertToStr(); }
            set
            {
                DateTime Start;
                // Text that does not parse is ignored without notice. Seconds are rounded to the
                // nearest minute before the value is stored.
                if (DateTime.TryParse(value, out Start))
                {
                    // Convert.ToInt32 rounds, so 9:30:40 becomes 571 minutes.
                    int StartTimeTmp = Convert.ToInt32(Start.TimeOfDay.TotalMinutes);
                    if (_StartTime != StartTimeTmp)
                    {
                        _StartTime = StartTimeTmp;
                        StartTimeChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Pre-alarm time for AZ-120 sound/vibrate alarm at port 
        /// </summary>
        public int PreAlarmTime
        {
            get { return _PreAlarmTime; }
            // This changes only the field; it raises no notification and does no validation.
            set {
                if (_PreAlarmTime != value)
                {
                    _PreAlarmTime = value;
                }
            }
        }

        /// <summary>
        /// Duration
        /// </summary>
        public string Duration
        {
            get { return CreateDurationString(_Duration); }
            set
            {
                // Null is ignored, and so is text that fails to parse. Only a real change runs the
                // validation and notifications.
                if (value != null)
                {
                    int DurationTmp;
                    if (ParseDurationString(value, out DurationTmp) && _Duration != DurationTmp)
                    {
                        _Duration = DurationTmp;
                        DurationChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Stop time (12h)
        /// </summary>
        public string StopTime
        {
            // The stop time can pass midnight. Start 23:00 plus 120 minutes is 1500 minutes, shown
            // as 1:00 AM.
            get { return new Time12h(_StartTime + _Duration).ConvertToStr(); }
            set
            {
                DateTime Stop;
                // Parsing here goes through _Time, while the StartTime setter uses
                // DateTime.TryParse directly.
                if (_Time.TryParse(value, out Stop))
                    StopTimeChanged(Convert.ToInt32(Stop.TimeOfDay.TotalMinutes));
            }
        }

        /// <summary>
        /// Start time (minutes from midnight)
        /// </summary>
        public int StartTimeMinutes
        {
            get { return _StartTime; }
        }

        /// <summary>
        /// Duration (minutes)
        /// </summary>
        public int DurationMinutes
        {
            get { return _Duration; }
        }

        /// <summary>
        /// Days this device is active
        /// </summary>
        /// <remarks>
        ///  0 Sunday
        ///  1 Monday
        ///  2 Tuesday
        ///  3 Wednesday
        ///  4 Thursday
        ///  5 Friday
        ///  6 Saturday
        ///  </remarks>
        public bool[] ExecuteDays
        {
            get
            {
                // A daily item reports all seven days no matter which day flags are set.
                if (_IsDaily)
                    return new bool[] { true, true, true, true, true, true, true };

                bool[] ExecuteDaysTmp = new bool[7];
                if (_IsSundaySelected)
                    ExecuteDaysTmp[0] = true;

                if (_IsMondaySelected)
                    ExecuteDaysTmp[1] = true;

                if (_IsTuesdaySelected)
                    ExecuteDaysTmp[2] = true;

                if (_IsWednesdaySelected)
                    ExecuteDaysTmp[3] = true;

                if (_IsThursdaySelected)
                    ExecuteDaysTmp[4] = true;

                if (_IsFridaySelected)
                    ExecuteDaysTmp[5] = true;

                if (_IsSaturdaySelected)
                    ExecuteDaysTmp[6] = true;

                return ExecuteDaysTmp;
            }
        }

        /// <summary>
        /// Daily?
        /// </summary>
        public bool IsDaily
        {
            get { return _IsDaily; }
            set
            {
                // Setting the same value again does nothing. Setting it to false clears weekly as
                // well, which leaves the item neither daily nor weekly.
                if (_IsDaily != value)
                {
                    _IsDaily = value;

                    // Validate the start date
                    ValidateStartDate();
                    
                    // Change to the opposite recurrance type
                    _IsWeekly = false;
                    // Only the opposite flag is announced here; IsDaily itself is not.
                    NotifyPropertyChanged("IsWeekly");

                    // Notify the scheduler that this item is updated
                    _Parent.ItemUpdate(this);
                }
            }
        }

        /// <summary>
        /// Weekly?
        /// </summary>
        public bool IsWeekly
        {
            get { return _IsWeekly; }
            set
            {
                // Setting IsWeekly to false also clears daily, which leaves the item neither daily
                // nor weekly.
                if (_IsWeekly != value)
                {
                    _IsWeekly = value;

                    // Change to the opposite recurrance type
                    _IsDaily = false;

                    // Validate the start date
                    ValidateStartDate();

                    NotifyPropertyChanged("IsDaily");

                    // Notify the scheduler that this item is updated
                    _Parent.ItemUpdate(this);
                }
            }
        }

        /// <summary>
        /// Interval for daily execution
        /// </summary>
        public int DailyInterval
        {
            get { return _DailyInterval; }
            set
            {
                // The value is clamped to between 1 and MaxDailyInterval. A UI update is raised
                // only if the stored value changes.
                int DailyIntervalTmp = value;

                // Adjust for min/max values
                if (value > _Config.MaxDailyInterval)
                    DailyIntervalTmp = _Config.MaxDailyInterval;
                else if (value < 1)
                    DailyIntervalTmp = 1;

                if (_DailyInterval != DailyIntervalTmp)
                {
                    _DailyInterval = DailyIntervalTmp;

                    // Notify the UI
                    NotifyPropertyChanged("DailyInterval");
                }
            }
        }

        /// <summary>
        /// Interval for weekly execution
        /// </summary>
        public int WeeklyInterval
        {
            get { return _WeeklyInterval; }
            set
            {
                // A notification is raised only when the value is clamped, so the UI is corrected
                // to the limit; a value in range is stored without one.
                if (value > _Config.MaxWeeklyInterval)
                {
                    _WeeklyInterval = _Config.MaxWeeklyInterval;

                    // Notify the UI
                    NotifyPropertyChanged("WeeklyInterval");
                }
                else if (value < 1)
                {
                    _WeeklyInterval = 1;

                    // Notify the UI
                    NotifyPropertyChanged("WeeklyInterval");
                }
                else
                    _WeeklyInterval = value;
            }
        }

        /// <summary>
        /// Sunday selected?
        /// </summary>
        public bool IsSundaySelected
        {
            get { return _IsSundaySelected; }
            set
            {
                // This runs every time, even when the value does not change, and it revalidates
                // the start date and notifies the parent.
                _IsSundaySelected = value;
                DayOfWeekChanged();

                // Notify the scheduler that this item is updated
                _Parent.ItemUpdate(this);
            }
        }

        /// <summary>
        /// Monday selected?
        /// </summary>
        public bool IsMondaySelected
        {
            get { return _IsMondaySelected; }
            set
            {
                _IsMondaySelected = value;
                DayOfWeekChanged();

                // Notify the scheduler that this item is updated
                _Parent.ItemUpdate(this);
            }
        }

        /// <summary>
        /// Tuesday selected?
        /// </summary>
        public bool IsTuesdaySelected
        {
            get { return _IsTuesdaySelected; }
            set
            {
                _IsTuesdaySelected = value;
                DayOfWeekChanged();

                // Notify the scheduler that this item is updated
                _Parent.ItemUpdate(this);
            }
        }

        /// <summary>
        /// Wednesday selected?
        /// </summary>
        public bool IsWednesdaySelected
        {
            get { return _IsWednesdaySelected; }
            set
            {
                _IsWednesdaySelected = value;
                DayOfWeekChanged();

                // Notify the scheduler that this item is updated
                _Parent.ItemUpdate(this);
            }
        }

        /// <summary>
        /// Thursday selected?
        /// </summary>
        public bool IsThursdaySelected
        {
            get { return _IsThursdaySelected; }
            set
            {
                _IsThursdaySelected = value;
                DayOfWeekChanged();

                // Notify the scheduler that this item is updated
                _Parent.ItemUpdate(this);
            }
        }

        /// <summary>
        /// Friday selected?
        /// </summary>
        public bool IsFridaySelected
        {
            get { return _IsFridaySelected; }
            set
            {
                _IsFridaySelected = value;
                DayOfWeekChanged();

                // Notify the scheduler that this item is updated
                _Parent.ItemUpdate(this);
            }
        }

        /// <summary>
        /// Saturday selected?
        /// </summary>
        public bool IsSaturdaySelected
        {
            get { return _IsSaturdaySelected; }
            set
            {
                _IsSaturdaySelected = value;
                DayOfWeekChanged();

                // Notify the scheduler that this item is updated
                _Parent.ItemUpdate(this);
            }
        }

        /// <summary>
        /// Start date (null if not configured to use this field)
        /// </summary>
        public DateTime? StartDate
        {
            get { return _StartDate; }
            set {
                // Only an actual change is validated. ValidateStartDate uses .Value, so null fails
                // there when the config is interval type.
                if (_StartDate != value)
                {
                    _StartDate = value;
                    ValidateStartDate(); 
                }
            }
        }

        /// <summary>
        /// Next valid start date
        /// </summary>
        public DateTime? ValidStartDate
        {
            get
            {
                // If the start time has already passed today, the earliest start is tomorrow. At
                // 10:00 with a 9:00 start, this gives tomorrow.
                return _Time.Now.TimeOfDay.TotalMinutes < _StartTime ? _Time.Today : _Time.Today.AddDays(1);
            }
        }

        /// <summary>
        /// Latest valid start date
        /// </summary>
        public DateTime? ValidEndDate
        {
            get
            {
                DateTime EndDate;

                // The range is one year minus a day, or one month minus a day. From 15 Jan that
                // gives 14 Jan the next year, or 14 Feb.
                if (_Config.StartDateSelectionRange == StartDateTypes.DateAndMonth)
                    EndDate = ((DateTime)ValidStartDate).AddYears(1).AddDays(-1);
                else
                    EndDate = ((DateTime)ValidStartDate).AddMonths(1).AddDays(-1);

                return EndDate;
            }
        }

        /// <summary>
        /// Delete this scheduler item
        /// </summary>
        public Command CDeleteSchedulerItem
        {
            get { return _CDeleteSchedulerItem; }
        }

        /// <summary>
        /// Selected options
        /// </summary>
        /// <value>The selected option(s)</value>
        public SchedulerOptions SelectedOptions
        {
            get { return _OptionsEnabled; } 
            set { _OptionsEnabled = value; }
        }

        /// <summary>
        /// Is the Resume Option selected?
        /// </summary>
        /// <value><c>true</c> if Resume option is selected; otherwise, <c>false</c>.</value>
        public bool ResumeOption
        {
            get { return _OptionsEnabled.HasFlag(SchedulerOptions.Resume); }
            set
            {
                // Clears or sets only the Resume bit and leaves other flags as they are.
                _OptionsEnabled = value == false
                                    ? _OptionsEnabled & ~SchedulerOptions.Resume
                                    : _OptionsEnabled | SchedulerOptions.Resume;
            }
        }

        /// <summary>
        /// Is the Auto Start Option selected?
        /// </summary>
        /// <value><c>true</c> if Auto Start option is selected; otherwise, <c>false</c>.</value>
        public bool AutoStartOption
        {
            get { return _OptionsEnabled.HasFlag(SchedulerOptions.AutoStart); }
            set
            {
                _OptionsEnabled = value == false
                                    ? _OptionsEnabled & ~SchedulerOptions.AutoStart
                                    : _OptionsEnabled | SchedulerOptions.AutoStart;
            }
        }

        /// <summary>
        /// Returns the number of days that are selected in the week
        /// </summary>
        /// <returns>
        /// Number of day selected
        /// </returns>
        public int NumberOfDaysSelectedInWeek()
        {
            int DayCount = 0;

            if (IsSundaySelected)
                DayCount++;
            if (IsMondaySelected)
                DayCount++;
            if (IsTuesdaySelected)
                DayCount++;
            if (IsWednesdaySelected)
                DayCount++;
            if (IsThursdaySelected)
                DayCount++;
            if (IsFridaySelected)
                DayCount++;
            if (IsSaturdaySelected)
                DayCount++;

            return DayCount;
        }

        /// <summary>
        /// Convert recurrance type to a string
        /// </summary>
        /// <returns>
        /// "Daily"
        /// "Weekly"
        /// </returns>
        public string RecurrenceTypeToString()
        {
            if (_IsDaily)
                return "Daily";
            else
                return "Weekly";
        }

        /// <summary>
        /// Convert selected days of week to a string
        /// </summary>
        /// <returns>
        /// Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday
        /// </returns>
        public string DaysOfWeekToString()
        {
            // Days appear in Sunday to Saturday order with no spaces. SelectDaysOfWeek(string)
            // reads back this same format.
            string DaysOfWeek = "";

            if (IsSundaySelected)
                DaysOfWeek = "Sunday";

            if (IsMondaySelected)
                DaysOfWeek += (String.IsNullOrEmpty(DaysOfWeek) ? "" : ",") + "Monday";

            if (IsTuesdaySelected)
                DaysOfWeek += (String.IsNullOrEmpty(DaysOfWeek) ? "" : ",") + "Tuesday";

            if (IsWednesdaySelected)
                DaysOfWeek += (String.IsNullOrEmpty(DaysOfWeek) ? "" : ",") + "Wednesday";

            if (IsThursdaySelected)
                DaysOfWeek += (String.IsNullOrEmpty(DaysOfWeek) ? "" : ",") + "Thursday";

            if (IsFridaySelected)
                DaysOfWeek += (String.IsNullOrEmpty(DaysOfWeek) ? "" : ",") + "Friday";

            if (IsSaturdaySelected)
                DaysOfWeek += (String.IsNullOrEmpty(DaysOfWeek) ? "" : ",") + "Saturday";

            return DaysOfWeek;
        }

        /// <summary>
        /// Return an array of selected days of week
        /// Sunday = 0
        /// </summary>
        /// <returns>
        /// Array of selected days
        /// </returns>
        /// <remarks>
        /// Elements will be filled depending on how many days are selected in the array.
        /// </remarks>
        public byte[] DaysOfWeekToArray()
        {
            // The array length matches the number of selected days, so each index is filled once.
            // It is sorted in ascending order, so element 0 is the earliest selected weekday.
            byte[] SelectedDays = new byte[NumberOfDaysSelectedInWeek()];
            int i = 0;

            if (IsSundaySelected)
            {
                SelectedDays[i] = 0;
                ++i;
            }

            if (IsMondaySelected)
            {
                SelectedDays[i] = 1;
                ++i;
            }

            if (IsTuesdaySelected)
            {
                SelectedDays[i] = 2;
                ++i;
            }

            if (IsWednesdaySelected)
            {
                SelectedDays[i] = 3;
                ++i;
            }

            if (IsThursdaySelected)
            {
                SelectedDays[i] = 4;
                ++i;
            }

            if (IsFridaySelected)
            {
                SelectedDays[i] = 5;
                ++i;
            }

            if (IsSaturdaySelected)
                SelectedDays[i] = 6;

            return SelectedDays;
        }

        /// <summary>
        /// Select the days of week that are in the string list from the hard drive
        /// </summary>
        /// <param name="SelectedDays">
        /// Days of week selected
        /// Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday
        /// </param>
        /// <exception cref="ArgumentException">If days are not formated correctly</exception>
        void SelectDaysOfWeek(string SelectedDays)
        {
            // Null or empty means no days are selected, and does not throw.
            if (String.IsNullOrEmpty(SelectedDays))
                return;

            // Matching is exact and case-sensitive, so " Monday" with a space throws. Days already
            // selected before the throw stay selected.
            foreach (string Day in SelectedDays.Split(','))
            {
                switch(Day)
                {
                    case "Sunday":
                        IsSundaySelected = true;
                        break;
                    case "Monday":
                        IsMondaySelected = true;
                        break;
                    case "Tuesday":
                        IsTuesdaySelected = true;
                        break;
                    case "Wednesday":
                        IsWednesdaySelected = true;
                        break;
                    case "Thursday":
                        IsThursdaySelected = true;
                        break;
                    case "Friday":
                        IsFridaySelected = true;
                        break;
                    case "Saturday":
                        IsSaturdaySelected = true;
                        break;
                    default:
                        throw new ArgumentException("Argument SelectedDays is invalid.");
                }
            }
        }

        /// <summary>
        /// Select the days of week that are in the int array from the hard drive
        /// Sunday = 0
        /// </summary>
        /// <param name="SelectedDays">Array of days to be selected</param>
        /// <exception cref="ArgumentException">If days are not formated correctly</exception>
        void SelectDaysOfWeek(int[] SelectedDays)
        {
            // Values outside 0 to 6 throw. Duplicates only select the same day again.
            foreach (int Day in SelectedDays)
            {
                switch(Day)
                {
                    case 0:
                        IsSundaySelected = true;
                        break;
                    case 1:
                        IsMondaySelected = true;
                        break;
                    case 2:
                        IsTuesdaySelected = true;
                        break;
                    case 3:
                        IsWednesdaySelected = true;
                        break;
                    case 4:
                        IsThursdaySelected = true;
                        break;
                    case 5:
                        IsFridaySelected = true;
                        break;
                    case 6:
                        IsSaturdaySelected = true;
                        break;
                    default:
                        throw new ArgumentException("Argument SelectedDays is invalid.");
                }
            }
        }

        /// <summary>
        /// Delete the event
        /// </summary>
        /// <remarks>
        /// Calling Remove will delete this instance.
        /// </remarks>
        void CmdDeleteSchedulerItem()
        {
            _Parent.Remove(this);
        }

        /// <summary>
        /// A new start time has been entered
        /// </summary>
        void StartTimeChanged()
        {
            // The time is rounded first so the parent and the UI see the final value. The start
            // date is checked last because ValidStartDate depends on the start time.
            ValidateStartTime();
            _Parent.ItemUpdate(this);
            NotifyPropertyChanged("StopTime");
            NotifyPropertyChanged("ValidStartDate");
            NotifyPropertyChanged("ValidEndDate");
            ValidateStartDate();
        }

        /// <summary>
        /// A new duration has been entered
        /// </summary>
        void DurationChanged()
        {
            ValidateDuration();
            _Parent.ItemUpdate(this);
            NotifyPropertyChanged("StopTime");
        }

        /// <summary>
        /// Stop time updated
        /// </summary>
        /// <param name="StopTime">Time at which the test will self-terminate</param>
        void StopTimeChanged(int StopTime)
        {
            // Duration moves by the difference between the new stop time and the current stop time
            // of day. Start 60, duration 60, new stop 180: 60 + 180 - 120 = 120. The result can be
            // zero, and ValidateDuration then clamps it to the minimum. A negative result wraps by a day.
            int DurationTmp = _Duration + StopTime - (_StartTime + _Duration) % MiscConstants.MinutesPerDay;
            if (DurationTmp < 0)
                DurationTmp += MiscConstants.MinutesPerDay;
            if (_Duration != DurationTmp)
            {
                _Duration = DurationTmp;
                ValidateDuration();
                _Parent.ItemUpdate(this);
                NotifyPropertyChanged("Duration");
                NotifyPropertyChanged("StopTime");
            }
        }

        /// <summary>
        /// Day of the week selection changed
        /// </summary>
        void DayOfWeekChanged()
        {
            ValidateStartDate();
        }

        /// <summary>
        /// Valid the start time entered
        /// </summary>
        void ValidateStartTime()
        {
            // Normalize the start time to the nearest acceptable resolution
            int StartResidue = _StartTime % _Config.StartTimeResolution;
            if (StartResidue != 0)
            {
                // Exactly half way rounds up. With resolution 15 and 547 minutes, the residue is 7
                // and 15 - 7 = 8 > 7, so it rounds down to 540.
                if (_Config.StartTimeResolution - StartResidue > _Config.StartTimeResolution / 2)
                    // Round down
                    _StartTime -= StartResidue;
                else
                    // Round up
                    _StartTime += (_Config.StartTimeResolution - StartResidue);

                // Rounding up can reach 1440 or more; the display wraps that past midnight.
                NotifyPropertyChanged("StartTime");
            }
        }

        /// <summary>
        /// Validate the duration entered
        /// </summary>
        void ValidateDuration()
        {
            // A value out of range is clamped and the method returns at once, so the limit is not
            // rounded to DurationInterval.
            if (_Duration < _Config.DurationMin)
            {
                _Duration = _Config.DurationMin;
                NotifyPropertyChanged("Duration");
                return;
            }
            else if (_Duration > _Config.DurationMax)
            {
                _Duration = _Config.DurationMax;
                NotifyPropertyChanged("Duration");
                return;
            }

            // Normalize the duration to the nearest acceptable resolution
            int DurationResidue = _Duration % _Config.DurationInterval;
            if (DurationResidue != 0)
            {
                // With interval 30 and a 75-minute duration, the residue is 15 and 30 - 15 = 15 is
                // not more than 15, so it rounds up to 90.
                if (_Config.DurationInterval - DurationResidue > _Config.DurationInterval / 2)
                    // Round down
                    _Duration -= DurationResidue;
                else
                    // Round up
                    _Duration += (_Config.DurationInterval - DurationResidue);

                NotifyPropertyChanged("Duration");
            }
        }

        /// <summary>
        /// Valid the start date entered
        /// </summary>
        void ValidateStartDate()
        {
            // Adjust the start date to start at the earliest possible chosen start date
            if (!_Config.IsIntervalType)
                return;

            // Start date less than the earliest start date allowed
            if (_StartDate.Value.CompareTo(ValidStartDate) < 0)
                _StartDate = ValidStartDate;

            // Only daily items are capped at ValidEndDate here; weekly items are checked after the
            // weekday shift below.
            if (IsDaily)
            {
                // Start date greater than the latest start date allowed
                if (_StartDate.Value.CompareTo(ValidEndDate) > 0)
                    _StartDate = ValidEndDate;
            }
            else
            {
                byte[] SelectedDaysOfWeek = DaysOfWeekToArray();
                // With no days selected the method returns early and no StartDate notification is
                // raised.
                if (SelectedDaysOfWeek.Length < 1)
                    return;

                // Determine the first sequential start date to match the day of the week selected
                // in reference to the earliest start date
                int StartDayOfWeek = (int)_StartDate.Value.DayOfWeek;
                // The date moves forward to the nearest selected weekday on or after the current
                // day. A Friday (5) with only Monday (1) selected moves 7 - 5 + 1 = 3 days.
                int NextDayOfWeek = (int)SelectedDaysOfWeek[0] + 7;
                foreach (byte Day in SelectedDaysOfWeek)
                {
                    if (Day >= StartDayOfWeek)
                    {
                        NextDayOfWeek = Day;
                        break;
                    }
                }
                _StartDate = _StartDate.Value.AddDays(NextDayOfWeek - StartDayOfWeek);

                // Ensure it works with the latest possible date allowed
                // Go back to the previous week and determine if the previous week works
                if (_StartDate.Value.CompareTo(ValidEndDate) > 0)
                    _StartDate = _StartDate.Value.AddDays(-7);
            }

            NotifyPropertyChanged("StartDate");
        }

        /// <summary>
        /// Create a duration string
        /// </summary>
        /// <param name="DurationInMinutes">Duration in minutes</param>
        /// <returns>
        /// Duration in string format
        /// </returns>
        static string CreateDurationString(int DurationInMinutes)
        {
            // 90 gives "1 hour 30 minutes", 120 gives "2 hours", and 0 gives "0 minutes".
            int hours = DurationInMinutes / MiscConstants.MinutesPerHour;
            int minutes = DurationInMinutes % MiscConstants.MinutesPerHour;
            string TimePeriod = "";

            // Create the hour part of the string
            if (hours == 1)
                TimePeriod = hours.ToString() + " hour";
            else if (hours > 1)
                TimePeriod = hours.ToString() + " hours";

            // Create the minute part of the string
            if (minutes == 0 && String.IsNullOrEmpty(TimePeriod))
                TimePeriod += "0 minutes";
            // Negative values produce an empty string.
            if (minutes == 1)
            {
                if (!String.IsNullOrEmpty(TimePeriod))
                    TimePeriod += " ";
                TimePeriod += "1 minute";
            }
            else if (minutes > 1)
            {
                if (!String.IsNullOrEmpty(TimePeriod))
                    TimePeriod += " ";
                TimePeriod += minutes.ToString() + " minutes";
            }

            return TimePeriod;
        }

        /// <summary>
        /// Parse the string displayed on the UI
        /// </summary>
        /// <param name="TimePeriod">Time to run in string format</param>
        /// <param name="Minutes">Duration converted to minutes</param>
        /// <returns>
        /// True if valid time period string
        /// false if invalid
        /// </returns>
        /// <remarks>
        /// Any leading whitespaces are ignored.
        /// Any trailing whitespaces are ignored.
        /// Format of 10 minutes is "10 m", "10min", "10 minute", or "10 minutes"
        /// Format of 1 hour is "1 h", "1hr", "1 hrs", "1 hour", or "1 hours"
        /// Several number/unit pairs may follow each other, e.g. "1 h 30 m"
        /// All examples above are good and will be accepted
        /// </remarks>
        static bool ParseDurationString(string TimePeriod, out int Minutes)
        {
            // Minutes stays 0 on every failure path.
            Minutes = 0;

            // Validate the string
            TimePeriod = TimePeriod.Trim();
            if (TimePeriod.Length == 0)
                return false;
            // The text must start with a digit and end with a letter, so "30" alone and "min 30"
            // are both rejected.
            if (!Char.IsDigit(TimePeriod[0]) || !Char.IsLetter(TimePeriod[TimePeriod.Length - 1]))
                return false;

            // Loop until the all the substrings are parsed
            int indexOfNumStr = 1;
            while (TimePeriod.Length > 0)
            {
                // Legnth the number string
                for (; indexOfNumStr < TimePeriod.Length; indexOfNumStr++)
                {
                    if (!Char.IsDigit(TimePeriod[indexOfNumStr]))
                    {
                        // After the loop, the index points at the last digit.
                        indexOfNumStr--;
                        break;
                    }
                }

                // Parse the integer until the first non-number character
                int Count;
                // TryParse fails on overflow, so a very long number returns false.
                if (!Int32.TryParse(TimePeriod.Substring(0, indexOfNumStr + 1), out Count))
                    return false;
                // The unit is read from the rest of the text; spaces between the number and its
                // unit are allowed.
                indexOfNumStr++;

                // Trim the leading whitespaces in the remaining string
                TimePeriod = TimePeriod.Substring(indexOfNumStr).TrimStart();

                // Read up until a number
                indexOfNumStr = 0;
                for (; indexOfNumStr < TimePeriod.Length; indexOfNumStr++)
                {
                    if (!Char.IsLetter(TimePeriod[indexOfNumStr]))
                    {
                        indexOfNumStr--;
                        break;
                    }
                }
                // Ensure not to go out of bounds
                if (indexOfNumStr > TimePeriod.Length - 1)
                    indexOfNumStr = TimePeriod.Length - 1;

                // Determine the type of string
                int DurationType = ReturnDurationUnitTypeInMinutes(TimePeriod.Substring(0, indexOfNumStr + 1));
                // Invalid string extension
                if (DurationType == 0)
                    return false;
                else
                    Minutes += (Count * DurationType);
                indexOfNumStr++;

                // Trim the leading whitespaces in the remaining string
                TimePeriod = TimePeriod.Substring(indexOfNumStr).TrimStart();
                indexOfNumStr = 0;
            }

            return true;
        }

        /// <summary>
        /// Return the value of the duration type
        /// </summary>
        /// <param name="UnitString">String representing the duration type</param>
        /// <returns>
        /// Mutiplyer value.
        /// 0 if string is invalid.
        /// 1 for minutes.
        /// 60 for hours.
        /// </returns>
        static int ReturnDurationUnitTypeInMinutes(string UnitString)
        {
            // Units are matched whole and ignore case, so "MIN" is accepted and "mins" is
            // rejected.
            if (UnitString.Equals("m", StringComparison.CurrentCultureIgnoreCase) ||
                UnitString.Equals("min", StringComparison.CurrentCultureIgnoreCase) ||
                UnitString.Equals("minute", StringComparison.CurrentCultureIgnoreCase) ||
                UnitString.Equals("minutes", StringComparison.CurrentCultureIgnoreCase))
                return 1;
            else if (UnitString.Equals("h", StringComparison.CurrentCultureIgnoreCase) ||
                     UnitString.Equals("hr", StringComparison.CurrentCultureIgnoreCase) ||
                     UnitString.Equals("hrs", StringComparison.CurrentCultureIgnoreCase) ||
                     UnitString.Equals("hour", StringComparison.CurrentCultureIgnoreCase) ||
                     UnitString.Equals("hours", StringComparison.CurrentCultureIgnoreCase))
                return MiscConstants.MinutesPerHour;
            else
                return 0;
        }
    }
}
