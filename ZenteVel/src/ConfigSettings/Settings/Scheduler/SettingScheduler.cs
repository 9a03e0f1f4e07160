/*
 * Holds the editable list of schedule entries behind a configuration screen, checks them and moves
 * them between three forms: the UI list, a flat key/value dictionary for saved settings, and
 * device bytes. Init must run first, because it sets the data source, the config, the unit budget
 * and the byte processor that every other path uses. Each change (adding, removing, an item edit,
 * or loading from settings or from the device) replaces the list and then calls Update(), which
 * rebuilds the error list and enables or disables the add command. When any message containing
 * "error" is present, both the dictionary export and the byte export write the scheduler as
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Memory;
using ZenteVel.Setting;

namespace ZenteVel.ConfigSettings.Settings.Scheduler
{
    /// <summary>
    /// Acts as the parent of its SettingSchedulerItem objects, so items call back into ItemUpdate
    /// and Remove here. Those callbacks keep the validation state current.
    /// </summary>
    public class SettingScheduler : ConfigUiItem, ISchedulerParent, ISettingInit, ISettingsGetDictionary, ISettingsGetData, ISettingsUpdate, IGetVal
    {
        #region member attributes

        /// <summary>
        /// Total scheduling units allowed for this scheduler type, set in Init. CheckAllotment
        /// compares the summed UnitAllotment of all items against it.
        /// </summary>
        private int _NumberOfSchedulerUnits;
        /// <summary>
        /// Type name read from the data source in Init; it picks the config and processor and turns
        /// on the 400GenExer legacy keys.
        /// </summary>
        private string _SchedulerType;

        /// <summary>
        /// The data source cast to its scheduler interface; its Time object is handed to every item
        /// and processor.
        /// </summary>
        private ISettingSchedulerUtil _Util;
        private SchedulerConfig _Config;

        /// <summary>
        /// Rebuilt on each Update run. "Error:" entries block export, while "Warning:" entries are
        /// only shown, because ErrorsPresent searches for the text "error".
        /// </summary>
        private List<string> _Errors = new List<string>();

        /// <summary>
        /// Converts between the item list and device bytes, in both directions; the concrete
        /// processor is chosen by type in Init.
        /// </summary>
        private SchProcessor _Processor;

        #endregion

        #region meber properties

        /// <summary>
        /// When the UI binds to this property, it gets a starter list of time values to show in a combobox
        /// This is a suggestion list, and is fixed (starting at 12:00 AM going to 11:45 PM in 15 minute increments)
        /// </summary>
        public List<string> TimeSuggestions
        {
            // Builds a new list on every read, so it follows the current StartTimeResolution.
            get { return GenerateSuggestedStartEndTimes(); }

        }

        /// <summary>
        /// When the UI binds to this property, it gets a starter list of time values to show in a combobox
        /// This is a suggestion list, and is fixed 
        /// </summary>
        public List<int> PreAlarmSuggestions
        {
            get
            {
                // Gives 1 through MaxPreAlarmTime, so a maximum of 5 yields 1..5 and a maximum of
                // 0 yields an empty list; a negative maximum makes Enumerable.Range throw.
                return Enumerable.Range(1, this._Config.MaxPreAlarmTime).ToList();
            }
        }

        /// <summary>
        /// When the UI binds to this property, it gets a starter list of time values to show in a combobox
        /// This is a suggestion list, and is fixed (15 minutes, 30 minutes, then whole hours up to the maximum duration)
        /// </summary>
        public List<string> DurationSuggestions
        {
            get { return GenerateSuggestedDurations(); }
        }

        /// <summary>
        /// Replaced by a new list on each change instead of being edited in place, so a UI bound to
        /// Schedulers sees a new reference when the change is announced.
        /// </summary>
        private List<SettingSchedulerItem> _Schedulers;
        public List<SettingSchedulerItem> Schedulers
        {
            get { return _Schedulers; }
        }

        public List<string> Errors
        {
            get { return _Errors; }
        }

        /// <summary>
        /// Is true for warnings as well as errors; the setter ignores its value because the result
        /// always comes from _Errors.
        /// </summary>
        public bool AreWarningsOrErrorsPresent
        {
            get { return _Errors.Count > 0; }
            set { }
        }

        public bool IsIntervalType
        {
            get { return this._Config.IsIntervalType; }
        }

        public bool IsEnabled
        {
            // Having no items means disabled: both exports then write the scheduler as off.
            get { return this._Schedulers.Count > 0; }
        }

        /// <summary>
        /// Update sets its CanExecute from the remaining allotment.
        /// </summary>
        private readonly Command _CAddScheduler;
        public Command CAddScheduler
        {
            get { return this._CAddScheduler; }
        }
        #endregion

        public SettingScheduler()
        {
            this._Schedulers = new List<SettingSchedulerItem>();

            // Starts as executable; the first Update run sets the real state from the allotment.
            this._CAddScheduler = new Command(CmdAddScheduler, true);

        }

        #region Commands

        /// <summary>
        /// Adds an item built from the config's defaults, so it relies on Init having set _Config
        /// and _Util.
        /// </summary>
        private void CmdAddScheduler()
        {
            this._Schedulers.Add(new SettingSchedulerItem(this._Config, this, this._Util.Time));
            // Copies into a new list so the following notification hands the UI a fresh reference.
            this._Schedulers = new List<SettingSchedulerItem>(this._Schedulers);
            NotifyPropertyChanged("Schedulers");
            // Revalidates after the add, which may disable the add command once the budget is used
            // up.
            Update();
        }

        #endregion

        #region Behavior

        /// <summary>
        /// Recomputes all validation state in a fixed order: clear the errors, check the allotment,
        /// check for conflicts, check weekly day selection, then notify. The list is cleared first
        /// so that old messages don't pile up across runs.
        /// </summary>
        private void Update()
        {
            this._Errors = new List<string>();

            //Get current Allotment
            int totalAllotment;
            // Worked example with a budget of 4: if 4 units are used, the status is 0 and adding
            // is disabled with no message; if 5 are used, the status is -1 and "Error: Used 5 of 4
            // schedulers." is added, which blocks export.
            int allotmentStatus = CheckAllotment(out totalAllotment);

            if (allotmentStatus < 1)
            {
                this._CAddScheduler.CanExecute = false;
  
                if (allotmentStatus < 0)
                {
                    this._Errors.Add("Error: Used " + totalAllotment.ToString() + " of " + this._NumberOfSchedulerUnits.ToString() + " schedulers.");
                }

            }
            else
            {
                this._CAddScheduler.CanExecute = true;
            }

            // Adds only warnings, so overlapping items alone never block export.
            this.CheckForSchdulerConflicts(this._Schedulers);
            this.ValidateSchedulers();

            NotifyPropertyChanged("AreWarningsOrErrorsPresent");
            NotifyPropertyChanged("Errors");
        }


        /// <summary>
        /// A weekly item with no days selected gets an error. The message numbers items from 1, so
        /// the first item is "Scheduler 1".
        /// </summary>
        private void ValidateSchedulers()
        {
            for (int i = 0; i < this._Schedulers.Count; i++)
            {
                if (this._Schedulers[i].IsWeekly && this._Schedulers[i].NumberOfDaysSelectedInWeek() < 1)
                {
                    this._Errors.Add("Error: Scheduler " + (i + 1).ToString() + " is set to run weekly but no days are selected.");
                }
            }
        }


        /// <summary>
        /// Compares each item with every earlier item, so each pair is tested once. A pair
        /// conflicts when they share a weekday and their minute ranges [start, start + duration]
        /// meet, ends included.
        /// </summary>
        private void CheckForSchdulerConflicts(List<SettingSchedulerItem> Source)
        {
            if (Source == null || Source.Count < 2)
            {
                return;
            }

            List<SettingSchedulerItem> schedulersChecked = new List<SettingSchedulerItem>();
            foreach (var item in Source)
            {
                //check all those before
                foreach (var checkedItem in schedulersChecked)
                {
                    //check to see if any day of week is in common between item and check item, if not continue as there cannot be a conflict
                    if (!DayOfWeekInCommon(item.ExecuteDays, checkedItem.ExecuteDays))
                    {
                        continue;
                    }

                    // The three tests cover equal starts, this item starting first and this item
                    // starting later; in each case the earlier-starting item's end is checked
                    // against the other's start.
                    bool conflict = false;
                    //check if the times are mathematically impossible to conflict, if they are, continue
                    if (item.StartTimeMinutes == checkedItem.StartTimeMinutes)
                    {
                        conflict = true;
                    }


                    if (item.StartTimeMinutes < checkedItem.StartTimeMinutes
                        && item.StartTimeMinutes + item.DurationMinutes >= checkedItem.StartTimeMinutes)
                    {
                        conflict = true;
                    }
                    else if (item.StartTimeMinutes > checkedItem.StartTimeMinutes
                             && item.StartTimeMinutes <= checkedItem.StartTimeMinutes + checkedItem.DurationMinutes
                    )
                        conflict = true;

                    if (conflict)
                    {
                        // IndexOf turns the items back into 1-based positions in Source, so the
                        // warning names the earlier item first.
                        this._Errors.Add("Warning: There is a conflict between schedulers " +
                                         (Source.IndexOf(checkedItem) + 1).ToString() + " and " +
                                         (Source.IndexOf(item) + 1).ToString() + ".");
                    }
                }
                schedulersChecked.Add(item);
            }
        }

        /// <summary>
        /// Both arrays must hold exactly seven weekday flags, or an ArgumentException is thrown; it
        /// returns true at the first index where both flags are set.
        /// </summary>
        private static bool DayOfWeekInCommon(bool[] A, bool[] B)
        {
            if (A.Length != B.Length)
            {
                throw new ArgumentException("Inputs A and B are not the same length.");
            }

            if (A.Length != 7)
            {
                throw new ArgumentException("Inputs A and B must be of size 7.");
            }

            for (int i = 0; i < A.Length; i++)
            {
                if (A[i] && B[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if the configuration is blocking
        /// </summary>
        /// <returns></returns>
        private bool ErrorsPresent()
        {
            // With no messages at all, skips the search.
            if (!this.AreWarningsOrErrorsPresent)
            {
                return false;
            }

            foreach (var err in this._Errors)
            {
                // Case-insensitive, culture-invariant substring search: "Error: Used 5 of 4
                // schedulers." matches, but "Warning: There is a conflict..." does not.
                if (CultureInfo.InvariantCulture.CompareInfo.IndexOf(err, "error", CompareOptions.IgnoreCase) > -1)
                    return true;
            }
            return false;
        }

        #region List Generation

        /// <summary>
        /// Steps are 15 minutes unless the config's start-time resolution is 60, in which case they
        /// are hourly.
        /// </summary>
        private List<string> GenerateSuggestedStartEndTimes()
        {
            int increment = 15; //how many minutes to increment the suggestion items by
            if (this._Config.StartTimeResolution == 60)
            {
                increment = 60;
            }

            var list = new List<string>(MiscConstants.MinutesPerDay / increment);
            // Produces the minutes 0, increment, 2×increment and so on, staying below
            // MinutesPerDay - 1; each is formatted by Time12h.
            for (int i = 0; i < MiscConstants.MinutesPerDay - 1; i += increment)
            {
                list.Add(new Time12h(i).ConvertToStr());
            }
            return list;
        }


        /// <summary>
        /// In these conditions &amp;&amp; binds tighter than ||, so each reads "minimum equals N,
        /// or (minimum below N and N divisible by the interval)". Example: with a minimum of 20 and
        /// an interval of 10, "15 minutes" is skipped, "30 minutes" is added, and whole hours are
        /// added up to DurationMax.
        /// </summary>
        private List<string> GenerateSuggestedDurations()
        {
            var list = new List<string>();

            //if minDuration is 15 or if its a singular minute set and 15 is divisible by the set amount
            if (this._Config.DurationMin == 15 ||
                this._Config.DurationMin < 15 && 15 % this._Config.DurationInterval == 0)
                list.Add("15 minutes");

            //if minDuration is 30 or if its a singular minute set and 30 is divisible by the set amount
            if (this._Config.DurationMin == 30 ||
                this._Config.DurationMin < 30 && 30 % (this._Config.DurationInterval) == 0)
                list.Add("30 minutes");

            //Add all hourly values less than max
            if (this._Config.DurationMin <= MiscConstants.MinutesPerHour && MiscConstants.MinutesPerHour % this._Config.DurationInterval == 0 )
            {
                for (int i = MiscConstants.MinutesPerHour; i <= this._Config.DurationMax; i += MiscConstants.MinutesPerHour)
                {
                    list.Add((i/ MiscConstants.MinutesPerHour).ToString() + " hours");
                }
            }

            return list;
        }

        #endregion

        #region Allotment Checking

        //how many more scheduling units are available
        private int CheckAllotment(out int AllotmentsUsed)
        {
            AllotmentsUsed = 0;
            foreach (var item in _Schedulers)
            {
                AllotmentsUsed += UnitAllotment(item);
            }

            if (AllotmentsUsed > this._NumberOfSchedulerUnits)       //Too many schedulers
            {
                return -1;
            }
            else if (AllotmentsUsed == this._NumberOfSchedulerUnits)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// A daily item costs 7 units under the Weekly repeat type, the same as a weekly item with
        /// every day selected. Under Hybrid, Interval or Daily it costs 1, and under any other type
        /// it costs 0. A weekly item costs one unit per selected day, so Mon/Wed/Fri costs 3, and
        /// an item that is neither daily nor weekly costs 0.
        /// </summary>
        private int UnitAllotment(SettingSchedulerItem Scheduler)  //how much allotment does this scheduler take
        {
            if (Scheduler.IsDaily)
            {
                if (_Config.RepeatIntervalType == RepeatTypes.Weekly)
                {
                    return 7;
                }
                else if (_Config.RepeatIntervalType == RepeatTypes.Hybrid)
                {
                    return 1;
                }
                else if (_Config.RepeatIntervalType == RepeatTypes.Interval)
                {
                    return 1;
                }
                else if (_Config.RepeatIntervalType == RepeatTypes.Daily)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
            else if (Scheduler.IsWeekly)
            {
                return Scheduler.NumberOfDaysSelectedInWeek();
            }
            else
            {
                return 0;
            }
        }

        #endregion

        #endregion

        #region ISchedulerParent

        /// <summary>
        /// Called by an item after it changes; the item argument is not used, because the whole
        /// list is revalidated.
        /// </summary>
        public void ItemUpdate(SettingSchedulerItem Item)
        {
            Update();
        }

        public void Remove(SettingSchedulerItem Scheduler)
        {
            // Removes the same instance the item passes in, then swaps in a new list and
            // revalidates, following the same pattern as adding.
            this._Schedulers.Remove(Scheduler);
            this._Schedulers = new List<SettingSchedulerItem>(this._Schedulers);
            NotifyPropertyChanged("Schedulers");
            Update();
        }


        #endregion

        #region Core

        #region Init

        /// <summary>
        /// Initializes the Setting. 
        /// This method must be called before any other method is called.
        /// </summary>
        /// <param name="DataSource">The data source this Setting should use</param>
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            // The cast comes before base.Init and throws InvalidCastException when the data source
            // does not implement ISettingSchedulerUtil.
            this._Util = (ISettingSchedulerUtil) DataSource;
            base.Init(Host, Parent, DataSource);

            this._SchedulerType = this._Util.GetTypeName();


            // Each known type sets the unit budget, the item size given to its processor, the
            // config subclass and the processor. An unknown name throws, so a successful Init
            // always leaves _Config and _Processor set.
            switch (this._SchedulerType)
            {
                case "TgWeekSch":
                    this._NumberOfSchedulerUnits = 16;
                    int itemSizeTg = 6;
                    this._Config = new TgSchConfigData();
                    this._Processor = new TgWeekSchProcessor(
                        this._NumberOfSchedulerUnits,
                        itemSizeTg,
                        this._Config,
                        this,
                        this._Util.Time);
                    break;
                case "TgWeekSchWOptions":
                    this._NumberOfSchedulerUnits = 16;
                    int itemSizeTgOpt = 8;
                    this._Config = new TgWeekSchWOptsConfigData();
                    this._Processor = new TgWeekSchWOptsProcessor(
                        this._NumberOfSchedulerUnits,
                        itemSizeTgOpt,
                        this._Config,
                        this,
                        this._Util.Time);
                    break;
                case "TeStartInhibitDailySch":
                    this._NumberOfSchedulerUnits = 4;
                    int itemSizeTeInhibit = 6;
                    this._Config = new TeStartInhibitSchConfigData();
                    this._Processor = new TeStartInhibitSchProcessor(
                        this._NumberOfSchedulerUnits,
                        itemSizeTeInhibit,
                        this._Config,
                        this,
                        this._Util.Time);
                    break;
                case "TgProWeekSch":
                    this._NumberOfSchedulerUnits = 7;
                    int itemSizeTgPro = 8;
                    this._Config = new TgProSchConfigData();
                    this._Processor = new TgProWeekSchProcessor(
                        this._NumberOfSchedulerUnits,
                        itemSizeTgPro,
                        this._Config,
                        this,
                        this._Util.Time);
                    break;
                case "TgProHybridWeekSch":
                    this._NumberOfSchedulerUnits = 7;
                    int itemSizeTgProHy = 9;
                    this._Config = new TgProHybridSchConfigData();
                    this._Processor = new TgProHybridWeekSchProcessor(
                        this._NumberOfSchedulerUnits,
                        itemSizeTgProHy,
                        this._Config,
                        this,
                        this._Util.Time);
                    break;
                case "400GenExer":
                    this._NumberOfSchedulerUnits = 1;
                    int itemSizeGenExer = 12;
                    this._Config = new Gsc400ExerConfigData();
                    this._Processor = new GSC400GenExerProcessor(
                        this._NumberOfSchedulerUnits,
                        itemSizeGenExer,
                        this._Config,
                        this,
                        this._Util.Time);
                    break;
                case "TgProExer":
                    this._NumberOfSchedulerUnits = 1;
                    int itemSizeTgProExer = 15;
                    this._Config = new TGProExerConfigData();
                    this._Processor = new TgProExerProcessor(
                        this._NumberOfSchedulerUnits,
                        itemSizeTgProExer,
                        this._Config,
                        this,
                        this._Util.Time);
                    break;
                default:
                    throw new InvalidOperationException("Unknown Scheduler Type");
            }
        }

        #endregion


        #region ISettingsDictionary

        /// <summary>
        /// Exports the state as one dictionary under this setting's key, plus the extra flat keys
        /// for the 400GenExer type.
        /// </summary>
        public void GetSettingsDictionary(ISettingsPopulate Populator)  //Collects all individual Member Variables for a Parent into A List
        {
            if (Populator == null)
            {
                throw new ArgumentNullException(nameof(Populator));
            }

            #region Forwards Compatability for 400 Exercisers

            // For this type, the flat sbo/snu keys are written in addition to the normal
            // dictionary.
            if (this._SchedulerType == "400GenExer")
            {
                ForwardsCompatibility_400GenExr(Populator);
            }

            #endregion

            #region Normal Settings

            // A scheduler that is empty or has blocking errors is saved only as Key plus
            // Enabled=false, so an invalid set is never written as active.
            if (!this.IsEnabled || this.ErrorsPresent())
            {
                Dictionary<string, string> _data = new Dictionary<string, string>(2)
                {
                    ["Key"] = this._Key,
                    ["Enabled"] = "false"
                };

                Populator.AddSetting(this.Key, _data);
                return;
            }

            // The capacity allows up to 8 keys per item plus the 3 header keys. CultureInfo with
            // an empty name is the invariant culture, so numbers are written without local
            // formatting.
            Dictionary<string, string> data = new Dictionary<string, string>(this._Schedulers.Count*(8) + 3)
            {
                ["Key"] = this._Key,
                ["Enabled"] = "true",
                ["SchedulerCount"] = _Schedulers.Count.ToString(new CultureInfo(string.Empty))
            };


            // Per-item keys carry a zero-based suffix (StartTime_0, Duration_0, ...), the same
            // names that Update(SetInfo) reads back.
            for (int i = 0; i < this._Schedulers.Count; i++)
            {
                data.Add("StartTime_" + i.ToString(), this._Schedulers[i].StartTimeMinutes.ToString(new CultureInfo(string.Empty)));
                data.Add("Duration_" + i.ToString(), this._Schedulers[i].DurationMinutes.ToString(new CultureInfo(string.Empty)));
                data.Add("RecurrenceType_" + i.ToString(), this._Schedulers[i].RecurrenceTypeToString());
                // Day flags are written only for weekly items; Update(SetInfo) reads DaysOfWeek_n
                // only when the recurrence type is "Weekly".
                if (this._Schedulers[i].IsWeekly)
                {
                    data.Add("DaysOfWeek_" + i.ToString(), this._Schedulers[i].DaysOfWeekToString());
                }

                if (this._Config.IsIntervalType)
                {
                    // Daily items export their daily interval and all other items export their
                    // weekly interval, under the same Interval_n key.
                    if (this._Schedulers[i].IsDaily)
                    {
                        data.Add("Interval_" + i.ToString(), this._Schedulers[i].DailyInterval.ToString(new CultureInfo(string.Empty)));
                    }
                    else
                    {
                        data.Add("Interval_" + i.ToString(), this._Schedulers[i].WeeklyInterval.ToString(new CultureInfo(string.Empty)));
                    }

                    // StartDate.Value throws when an interval-type item has no start date.
                    data.Add("StartDate_" + i.ToString(), this._Schedulers[i].StartDate.Value.ToString(new CultureInfo(string.Empty)));
                }

                if (this._Config.CanSetPreAlarm)
                {
                    data.Add("PreAlarm_" + i.ToString(), this._Schedulers[i].PreAlarmTime.ToString(new CultureInfo(string.Empty)));
                }

                // Options are written only when set; on reading, a missing Options_n key becomes
                // SchedulerOptions.None.
                if (this._Schedulers[i].SelectedOptions != SchedulerOptions.None)
                {
                    data.Add("Options_" + i.ToString(), this._Schedulers[i].SelectedOptions.ToString());
                }

            }

            Populator.AddSetting(this.Key, data);

            #endregion
        }

        /// <summary>
        /// Writes the first item as separate flat keys. The enable flag is always written, and it
        /// is false for an empty scheduler or one with blocking errors.
        /// </summary>
        private void ForwardsCompatibility_400GenExr(ISettingsPopulate Populator)
        {
            Dictionary<string, string> data;

            data = new Dictionary<string, string>(2)
            {
                ["Key"] = "sboExerciserEnable",
                
            };
            if (!this.IsEnabled || this.ErrorsPresent())
            {
                data.Add("Value","false" );
                Populator.AddSetting("sboExerciserEnable", data);
                return;
            }
            else
            {
                data.Add("Value", "true");
                Populator.AddSetting("sboExerciserEnable", data);

                // Only item 0 is read; this type's budget is 1 unit.
                data = new Dictionary<string, string>(3)
                {
                    ["Key"] = "snuExerciserPrealarm",
                    ["Value"] = this._Schedulers[0].PreAlarmTime.ToString(new CultureInfo(string.Empty)),
                    ["Unit"] = "min"
                };
                Populator.AddSetting("snuExerciserPrealarm", data);

                data = new Dictionary<string, string>()
                {
                    ["Key"] = "snuExerciserRunTime",
                    ["Value"] = this._Schedulers[0].DurationMinutes.ToString(new CultureInfo(string.Empty)),
                    ["Unit"] = "min"
                };
                Populator.AddSetting("snuExerciserRunTime", data);

                data = new Dictionary<string, string>()
                {
                    ["Key"] = "snuExerciserStartDate",
                    ["Value"] = this._Schedulers[0].StartDate.Value.Day.ToString(new CultureInfo(string.Empty)),
                    ["Unit"] = string.Empty
                };
                Populator.AddSetting("snuExerciserStartDate", data);

                // The start time is cut to whole hours, so 390 minutes becomes hour 6 and the 30
                // minutes are dropped.
                data = new Dictionary<string, string>()
                {
                    ["Key"] = "snuExerciserStartHour",
                    ["Value"] = (this._Schedulers[0].StartTimeMinutes / MiscConstants.MinutesPerHour).ToString(new CultureInfo(string.Empty)),
                    ["Unit"] = string.Empty
                };
                Populator.AddSetting("snuExerciserStartHour", data);

                // Repeats are stored in days: a daily interval of 3 gives 3, and a weekly interval
                // of 2 gives 2 × 7 = 14.
                data = new Dictionary<string, string>()
                {
                    ["Key"] = "snuExerciserRepeatInterval",
                    ["Value"] = (this._Schedulers[0].IsDaily ? this._Schedulers[0].DailyInterval : this._Schedulers[0].WeeklyInterval *7).ToString(new CultureInfo(string.Empty)),
                    ["Unit"] = "Days"
                };
                Populator.AddSetting("snuExerciserRepeatInterval", data);
            }

        }



        #endregion

        #region ISettingsData (and Update)

        /// <inheritdoc />
        public bool CanWrite(bool SingleWrite)
        {
            return true;
        }

        /// <inheritdoc />
        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            // An empty scheduler, or one with blocking errors, sends the processor an empty list
            // in place of the real items.
            List<SettingSchedulerItem> Data = this._Schedulers;

            if (!this.IsEnabled || this.ErrorsPresent())
            {
                Data = new List<SettingSchedulerItem>();
            }

            return _Processor.GetLowLevelData(Data);
        }

        /// <summary>
        /// Updates the Data for this Setting
        /// </summary>
        /// <param name="Data">Data must have the correct keys, otherwise exception</param>
        /// <exception cref="Exception"></exception>
        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData)
        {

            // With no saved entry the list is cleared; for 400GenExer, the flat legacy keys are
            // then tried as a source.
            if (Data.IsEmpty)
            {
                this._Schedulers = new List<SettingSchedulerItem>();
                if (this._SchedulerType == "400GenExer")
                {
                    Convert_400ExerSch(FullSettingsData);
                }
                NotifyPropertyChanged("Schedulers");
                Update();
                return;
            }

            // An explicit Enabled=false clears the list; a missing Enabled value goes on to load
            // the items.
            string str = Data["Enabled"];
            if (str != null && str.Equals("false", StringComparison.OrdinalIgnoreCase))
            {
                this._Schedulers = new List<SettingSchedulerItem>();
                NotifyPropertyChanged("Schedulers");
                Update();
                return;
            }

            // A missing SchedulerCount means one item, which allows the older single-item format.
            int nSchedulers = Data["SchedulerCount"] == null ? 1 : Convert.ToInt32(Data["SchedulerCount"], CultureInfo.InvariantCulture);


            this._Schedulers = new List<SettingSchedulerItem>();


            for (int i = 0; i < nSchedulers; i++)
            {
                string recurrenceType = null;
                int startTime = 0;
                int duration = 0;
                string daysOfWeek = null;
                int interval = 0;
                string startDate = null;
                int prealarm = 0;

                // Only item 0 falls back to the unsuffixed keys (RecurrenceType, StartTime,
                // Duration, ...); every later item must use the _n suffixed keys.
                if (i == 0)
                {
                    recurrenceType = Data["RecurrenceType_" + i.ToString()] ?? Data["RecurrenceType"];

                    startTime = Data["StartTime_" + i.ToString()] != null
                        ? Convert.ToInt32(Data["StartTime_" + i.ToString()], CultureInfo.InvariantCulture)
                        : Convert.ToInt32(Data["StartTime"], CultureInfo.InvariantCulture);
                    duration = Data["Duration_" + i.ToString()] != null
                        ? Convert.ToInt32(Data["Duration_" + i.ToString()], CultureInfo.InvariantCulture)
                        : Convert.ToInt32(Data["Duration"], CultureInfo.InvariantCulture);

                    if (recurrenceType == "Weekly")
                        daysOfWeek = Data["DaysOfWeek_" + i.ToString()] ?? Data["DaysOfWeek"];

                    if (this._Config.IsIntervalType)
                    {
                        interval = Data["Interval_" + i.ToString()] != null
                            ? Convert.ToInt32(Data["Interval_" + i.ToString()], CultureInfo.InvariantCulture)
                            : Convert.ToInt32(Data["Interval"], CultureInfo.InvariantCulture);
                        startDate = Data["StartDate_" + i.ToString()] ?? Data["StartDate"];
                    }

                    if (this._Config.CanSetPreAlarm)
                        prealarm = Data["PreAlarm_" + i.ToString()] != null
                            ? Convert.ToInt32(Data["PreAlarm_" + i.ToString()], CultureInfo.InvariantCulture)
                            : Convert.ToInt32(Data["PreAlarm"], CultureInfo.InvariantCulture);
                }
                else
                {
                    recurrenceType = Data["RecurrenceType_" + i.ToString()];
                    startTime = Convert.ToInt32(Data["StartTime_" + i.ToString()], CultureInfo.InvariantCulture);
                    duration = Convert.ToInt32(Data["Duration_" + i.ToString()]);

                    if (recurrenceType == "Weekly")
                        daysOfWeek = Data["DaysOfWeek_" + i.ToString()];

                    if (this._Config.IsIntervalType)
                    {
                        interval = Convert.ToInt32(Data["Interval_" + i.ToString()], CultureInfo.InvariantCulture);
                        startDate = Data["StartDate_" + i.ToString()];
                    }

                    if (this._Config.CanSetPreAlarm)
                        prealarm = Convert.ToInt32(Data["PreAlarm_" + i.ToString()], CultureInfo.InvariantCulture);

                }

                // Enum.Parse needs an exact SchedulerOptions member name and throws on any other
                // text.
                SchedulerOptions options = SchedulerOptions.None;
                if (Data["Options_" + i.ToString()] != null)
                    options = (SchedulerOptions)Enum.Parse(typeof(SchedulerOptions), Data["Options_" + i.ToString()]);

                // Only the text "Daily" makes a daily item; every other recurrence value,
                // including null, is passed as not daily.
                SettingSchedulerItem newItem = new SettingSchedulerItem(this._Config, this, this._Util.Time, startTime, duration, recurrenceType == "Daily", daysOfWeek, interval, startDate)
                {
                    PreAlarmTime = prealarm,
                    SelectedOptions = options
                };

                this._Schedulers.Add(newItem);
            }

            NotifyPropertyChanged("Schedulers");
            Update();
        }

        /// <summary>
        /// Rebuilds at most one item from the flat legacy keys, and adds nothing when the enable
        /// value is missing or false.
        /// </summary>
        private void Convert_400ExerSch(ZenteVel.Setting.Settings FullSettingsData)
        {
            SetInfo info = FullSettingsData["sboExerciserEnable"];
            string str = info["Value"];
            if (str == null)
                return;

            if (str.Equals("false", StringComparison.OrdinalIgnoreCase))
                return;


            info = FullSettingsData["snuExerciserPrealarm"];
            int prealarm = Convert.ToInt32(info["Value"], CultureInfo.InvariantCulture);
            info = FullSettingsData["snuExerciserRunTime"];
            int duration = Convert.ToInt32(info["Value"], CultureInfo.InvariantCulture);
            info = FullSettingsData["snuExerciserStartDate"];
            int startDate = Convert.ToInt32(info["Value"], CultureInfo.InvariantCulture);
            // Only the day of the month is stored, so the date is rebuilt in the current year and
            // month. A day that does not exist in this month, such as 31 in a 30-day month,
            // is moved to the last day of the month.
            DateTime startDateTime = new DateTime(this._Util.Time.Now.Year, this._Util.Time.Now.Month, Math.Min(startDate, DateTime.DaysInMonth(this._Util.Time.Now.Year, this._Util.Time.Now.Month)));
            info = FullSettingsData["snuExerciserStartHour"];
            int startHour = Convert.ToInt32(info["Value"], CultureInfo.InvariantCulture);
            info = FullSettingsData["snuExerciserRepeatInterval"];
            int repIntervalDays = Convert.ToInt32(info["Value"], CultureInfo.InvariantCulture);

            // A repeat that is a multiple of 7 days becomes weekly: 14 days gives weekly interval
            // 2 on the start date's weekday, while 10 days gives daily interval 10. A value of 0
            // also counts as weekly, with interval 0.
            bool isWeekly = (repIntervalDays % 7) == 0;
            int[] daysInWeek = new int[]
            {
                (int)startDateTime.DayOfWeek
            };

            // The stored hour is turned back into minutes, so hour 6 becomes start minute 360.
            SettingSchedulerItem settingSchedulerItem = new SettingSchedulerItem(this._Config, this, this._Util.Time, startHour * MiscConstants.MinutesPerHour, duration, !isWeekly, daysInWeek, isWeekly ? repIntervalDays / 7 : repIntervalDays, startDateTime )
            {
                PreAlarmTime = prealarm
            };

            this._Schedulers.Add(settingSchedulerItem);


        }

        /// <inheritdoc />
        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        /// <inheritdoc />
        public void Update(byte[] Data) //Update from the box
        {
            // The processor builds a new item list from the device bytes, which is then
            // revalidated like any other load.
            this._Schedulers = this._Processor.Update(Data);
            NotifyPropertyChanged("Schedulers");
            Update();
        }


        #endregion

        #region IGetVal

        /// <summary>
        /// Answers only the standard visibility property; any other property returns null.
        /// </summary>
        public Val GetVal(PropertyId Property)
        {
            if (Property == PropertyId.Standard_Visibility)
            {
                // Hidden items are reported as Visibility.Hidden, not Collapsed.
                return new VisibilityVal(this._IsVisible ? Visibility.Visible : Visibility.Hidden);
            }
            return null;
        }

        #endregion

        #endregion

    } //class


} //namespace
