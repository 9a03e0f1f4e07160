/*
 * Drives a modal window for editing a sender table: a list of input/output value pairs, the axis
 * units and, for current inputs on analog circuits, a 4-20mA resistor value. Open either loads an
 * existing table into the pair list or starts empty. It then fills the unit lists and blocks in
 * ShowDialog until the window closes, which raises Close. The OK and Apply toggles run
 * OkApplyAction, which checks for changes, validates the pairs and the resistor, builds and
 * processes a new SenderTable, and raises Update with it on success. Each pair calls back through
 * RemoveRequest, CheckXValue and CheckYValue to renumber itself and check its values.
 */
using EvlaLinConfigurator.GUI.Manager;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.Table;
using ZenteVel.Sender.YvalSpec;
using ZenteVel.Units;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
namespace EvlaLinConfigurator.UiCore
{
    internal class SenderUtilityView : ViewBase, IDataPairHolder
    {
        private const String NO_ERROR_MSG = "";
        private const String ERROR_MSG = "The sender table is invalid.";
        /// <summary>
        /// Local cap on the number of pairs; adding stops once the count reaches 15.
        /// </summary>
        private const Int32 MAX_TABLE_SIZE = 15;
        internal SenderUtilityView()
        {
            // Adding pairs starts enabled; LoadUserState, CmdAddNewDataPair and RemoveRequest
            // switch CanExecute as the count reaches or drops below the cap.
            _CAddNewDataPair = new Command(CmdAddNewDataPair, true);
        }  // ctor

        internal event EventHandler Update;
        /// <summary>
        /// Raises Update with the new table as the sender; the delegate is copied first so a
        /// handler removed between the null check and the call cannot cause a null invocation.
        /// </summary>
        private void OnUpdate(SenderTable Table)
        {
            EventArgs E = new EventArgs();
            EventHandler UpdateCopy = Update;
            if (UpdateCopy != null)
                UpdateCopy(Table, E);
        }
        internal event EventHandler Close;
        /// <summary>
        /// Raised from the window's Closed event whatever closed it (OK, Cancel or the window
        /// frame); the sender is always null.
        /// </summary>
        private void OnClose()
        {
            EventArgs E = new EventArgs();
            EventHandler CloseCopy = Close;
            if (CloseCopy != null)
                CloseCopy(null, E);
        }
        public ObservableCollection<DataPairView> Pairs
        {
            get
            {
                return _Pairs;
            }
        }
        /// <summary>
        /// True only when the first supported input type measures current and is a
        /// CircuitAnalogType; this gates the resistor handling in IsChanged, OkApplyAction and
        /// CreateUserTable. It needs _SupportedTypes to hold at least one entry, which Open
        /// provides.
        /// </summary>
        public Boolean Is4to20mAResistorVisible
        {
            get
            {
                if ((_SupportedTypes[0].InputType == SenderType.Current) && (_SupportedTypes[0] is CircuitAnalogType))
                    return true;
                return false;
            }
        }
        public String CurrentRes
        {
            get
            {
                return _CurrentRes;
            }
            set
            {
                _CurrentRes = value;
                NotifyPropertyChanged("CurrentRes");
            }
        }
        public List<String> XaxisUnitsList
        {
            get
            {
                return _XaxisUnitsList;
            }
            private set
            {
                _XaxisUnitsList = value;
                NotifyPropertyChanged("XaxisUnitsList");
            }
        }        // XaxisUnitsList
        public String XaxisUnitsSelectedItem
        {
            get
            {
                return _XaxisUnitsSelectedItem;
            }
            set
            {
                _XaxisUnitsSelectedItem = value;
                NotifyPropertyChanged("XaxisUnitsSelectedItem");
                // Also raises a change for CurrentResVisibility so anything bound to it re-reads
                // after the X unit changes.
                NotifyPropertyChanged("CurrentResVisibility");
            }
        }        // XaxisUnitsSelectedItem
        public List<String> YaxisUnitsList
        {
            get
            {
                return _YaxisUnitsList;
            }
            private set
            {
                if (_YaxisUnitsList != value)
                {
                    _YaxisUnitsList = value;
                    NotifyPropertyChanged("YaxisUnitsList");
                }
            }
        }        // YaxisUnitsList
        public String YaxisUnitsSelectedItem
        {
            get
            {
                return _YaxisUnitsSelectedItem;
            }
            set
            {
                if (_YaxisUnitsSelectedItem != value)
                {
                    // The prompt runs before the field changes, so it receives the old unit and
                    // the new one; e.g. switching F to C and answering Yes rewrites each valid Y
                    // value in C. Code that must change the unit without prompting sets the
                    // backing field directly, as LoadUserState and UpdateYaxisUnits do.
                    ConvertUnitsPopup(_YaxisUnitsSelectedItem, value);
                    _YaxisUnitsSelectedItem = value;
                    NotifyPropertyChanged("YaxisUnitsSelectedItem");
                }
            }
        }        // YaxisUnitsSelectedItem
        /// <summary>
        /// Bound to a toggle used as a button: setting it true runs OkApplyAction once and then
        /// resets it to false; the reset re-enters this setter with false, which only notifies.
        /// </summary>
        public Boolean ApplyIsChecked
        {
            get
            {
                return _ApplyIsChecked;
            }
            set
            {
                if (_ApplyIsChecked != value)
                {
                    _ApplyIsChecked = value;
                    NotifyPropertyChanged("ApplyIsChecked");

                    // Only let the Apply button fire when it's set to true
                    if (value == true)
                    {
                        OkApplyAction();
                        ApplyIsChecked = false;
                    }
                }
            }
        }        // ApplyIsChecked
        public Boolean OkIsChecked
        {
            get
            {
                return _OkIsChecked;
            }
            set
            {
                if (_OkIsChecked != value)
                {
                    _OkIsChecked = value;
                    NotifyPropertyChanged("OkIsChecked");

                    // Only let the OK button fire when it's set to true
                    if (value == true)
                    {
                        // if we're done then close
                        if (OkApplyAction() == false)
                        {
                            _Win.Close();
                        }
                        else
                        {
                            OkIsChecked = false;
                        }
                    }
                }
            }
        }        // OkIsChecked
        public Boolean CancelIsChecked
        {
            get
            {
                return _CancelIsChecked;
            }
            set
            {
                if (_CancelIsChecked != value)
                {
                    _CancelIsChecked = value;
                    NotifyPropertyChanged("CancelIsChecked");

                    // Only let the Cancel button fire when it's set to true
                    if (value == true)
                    {
                        // Closing here raises no Update; only Close follows, through _Win_Closed.
                        _Win.Close();
                    }
                }
            }
        }        // CancelIsChecked
        public String MsgText
        {
            get
            {
                return _MsgText;
            }
            set
            {
                _MsgText = value;
                NotifyPropertyChanged("MsgText");
            }
        }
        public Command CAddNewDataPair
        {
            get
            {
                return _CAddNewDataPair;
            }
        }

        /// <summary>
        /// _OriginalSender is set before loading so IsChanged compares later edits against this
        /// table; the pairs are loaded before the window exists.
        /// </summary>
        internal void Open(SenderTable Table, SenderYValSpecs Specs)
        {
            // Open with the loaded sender table.
            _OriginalSender = Table;
            LoadUserState(Table);
            Open(Table.YUnitType, Table.AvailableInputTypes, Specs, Table.XUnit, Table.YUnit);
        }
        /// <summary>
        /// With no original table, IsChanged always reports a change, so OK or Apply always
        /// validates and emits a table.
        /// </summary>
        internal void Open(String YvalUnitType, List<AnalogInputType> SupportedTypes, SenderYValSpecs Specs)
        {
            // Open with a default table.
            Open(YvalUnitType, SupportedTypes, Specs, null, null);
        }
        private void Open(String YvalUnitType, List<AnalogInputType> SupportedTypes, SenderYValSpecs Specs, String XUnit, String YUnit)
        {
            _YvalUnitType = YvalUnitType;
            _SupportedTypes = SupportedTypes;
            _YvalSpecs = Specs;

            // A new window is built on each call; its DataContext and Content are this object, and
            // the EditSenderWindow style supplies the visuals.
            _Win = new Window();
            _Win.Closed += _Win_Closed;
            _Win.DataContext = this;
            _Win.Style = (Style)Application.Current.TryFindResource("EditSenderWindow");
            _Win.Content = _Win.DataContext;
            _Win.Owner = GuiMng.GetMainWindow();
            _Win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // UpdateXaxisUnits selects the first unit of its list, so the X unit shown comes from
            // the first supported input type.
            UpdateXaxisUnits(_SupportedTypes[0].InputType);
            // Keeps YUnit when it is in the new list, otherwise picks the list's first unit,
            // without the conversion prompt.
            UpdateYaxisUnits(YvalUnitType, YUnit);
            // Blocks until the window closes; Update events are raised during this call.
            _Win.ShowDialog();
        }        // Open

        /// <summary>
        /// Returns true at the first difference between the edits and _OriginalSender: Y unit, pair
        /// count, each pair's X and Y, then the resistor when shown. A pair that is not valid
        /// counts as a change so OkApplyAction goes on to validation and shows the error. Example:
        /// the original has 3 pairs and the user added one, so 3 != 4 gives true.
        /// </summary>
        private Boolean IsChanged()
        {
            // Check if anything was changed.
            if (_OriginalSender == null)
                return true;

            if (_OriginalSender.YUnit != _YaxisUnitsSelectedItem)
                return true;

            if (_OriginalSender.NumOfEntries != _Pairs.Count)
                return true;

            for (Int32 i = 0; i < _OriginalSender.NumOfEntries; i++)
            {
                if (!_Pairs[i].IsValid)
                    return true;

                if (_OriginalSender.XValues[i] != _Pairs[i].XValue)
                    return true;
                if (_OriginalSender.YValues[i] != _Pairs[i].YValue)
                    return true;
            }

            if (Is4to20mAResistorVisible)
            {
                Int32 CurRes;
                // Resistor text that does not parse also counts as a change, so validation in
                // OkApplyAction reports it.
                if (!Int32.TryParse(_CurrentRes, out CurRes) || _OriginalSender.CurrentResistorOhms != CurRes)
                    return true;
            }

            return false;
        }        // IsChanged
        private void LoadUserState(SenderTable Table)
        {
            // Initial state data.
            if (Table == null)
                return;

            // Pairs are numbered from 1 in table order.
            for (Int32 i = 0; i < Table.NumOfEntries; i++)
            {
                _Pairs.Add(new DataPairView(Table.XValues[i], Table.YValues[i], i + 1, this));
            }
            // Uses the table's own size limit; a full table disables adding more pairs.
            if (Table.NumOfEntries == Table.MAX_TABLE_SIZE)
                _CAddNewDataPair.CanExecute = false;

            XaxisUnitsSelectedItem = Table.XUnit;
            // Backing field set directly so loading does not open the unit conversion prompt; the
            // notify keeps bindings in step.
            _YaxisUnitsSelectedItem = Table.YUnit;
            NotifyPropertyChanged("YaxisUnitsSelectedItem");
            // A resistor of zero or less leaves the default text "240" in place.
            if (Table.CurrentResistorOhms > 0)
                CurrentRes = Convert.ToString(Table.CurrentResistorOhms);
            MsgText = NO_ERROR_MSG;
        }        // LoadUserState

        private void _Win_Closed(object sender, EventArgs e)
        {
            OnClose();
        }        // _Win_Closed
        private void UpdateXaxisUnits(SenderType SensorType)
        {
            // Populate the right list for the combo box.
            List<String> XaxisUnits = new List<String>();
            // Each sender type maps to one X unit; any other type leaves the list empty and the
            // selection unchanged.
            switch (SensorType)
            {
                case SenderType.Resistance:
                    XaxisUnits.Add("Ohms");
                    break;
                case SenderType.Voltage:
                    XaxisUnits.Add("V");
                    break;
                case SenderType.Current:
                    XaxisUnits.Add("mA");
                    break;
            }

            XaxisUnitsList = XaxisUnits;

            if (XaxisUnits.Count > 0)
            {
                XaxisUnitsSelectedItem = XaxisUnits[0];
            }
        }        // UpdateXaxisUnits
        private void UpdateYaxisUnits(String YaxisUnitTypeSelectedItem, String SelectedUnit)
        {
            List<String> YaxisUnits = new List<String>();
            // Maps the Y unit type to its unit choices; an unknown type gives an empty list and
            // leaves the selection as it was.
            switch (YaxisUnitTypeSelectedItem)
            {
                case "Temperature":
                    YaxisUnits.Add("F");
                    YaxisUnits.Add("C");
                    break;
                case "Pressure":
                    YaxisUnits.Add("PSI");
                    YaxisUnits.Add("kPa");
                    break;
                case "Level":
                    YaxisUnits.Add("%");
                    break;
                case "Voltage":
                    YaxisUnits.Add("V");
                    break;
                case "Current":
                    YaxisUnits.Add("A");
                    break;
                case "Length":
                    YaxisUnits.Add("ft");
                    YaxisUnits.Add("m");
                    break;
                case "Speed":
                    YaxisUnits.Add("RPM");
                    break;
            }

            YaxisUnitsList = YaxisUnits;

            if (YaxisUnits.Count > 0)
            {
                if (SelectedUnit != null && YaxisUnits.IndexOf(SelectedUnit) > -1)
                {
                    _YaxisUnitsSelectedItem = SelectedUnit;
                }
                else
                {
                    _YaxisUnitsSelectedItem = YaxisUnits[0];
                }
                NotifyPropertyChanged("YaxisUnitsSelectedItem");
            }
        }        // UpdateYaxisUnits
        /// <summary>
        /// Returns true when the window should stay open because an error was shown, false when
        /// there was nothing to do or the new table was accepted. Checks run in order: unchanged
        /// edits, any pair whose text is not a number, the resistor text, then the full table built
        /// and processed by CreateUserTable, whose Error picks the message.
        /// </summary>
        private Boolean OkApplyAction()
        {
            if (!IsChanged())
            {
                MsgText = NO_ERROR_MSG;
                return false;
            }

            foreach (DataPairView DPV in _Pairs)
            {
                if (!DPV.IsValidNumber)
                {
                    MsgText = ERROR_MSG;
                    return true;
                }
            }

            if (Is4to20mAResistorVisible)
            {
                Int32 CurRes;
                ValidationError ResVErr = SenderTable.CurResistorValidate(_CurrentRes, out CurRes);
                if (ResVErr != ValidationError.NoError)
                {
                    MsgText = ErrMsg(ResVErr);
                    return true;
                }
            }

            SenderTable UserTable = CreateUserTable();
            if (UserTable.IsValid)
            {
                MsgText = NO_ERROR_MSG;
                OnUpdate(UserTable);
                // The accepted table becomes the new baseline, so pressing Apply again without
                // edits is treated as unchanged.
                _OriginalSender = UserTable;
                return false;
            }
            else
            {
                MsgText = ErrMsg(UserTable.Error);
                return true;
            }
        }        // OkApplyAction

        /// <summary>
        /// Turns a validation code into the text shown in MsgText; the low and high resistor codes
        /// share one text and unlisted codes fall back to the generic table error.
        /// </summary>
        private String ErrMsg(ValidationError vErr)
        {
            switch (vErr)
            {
                case ValidationError.TableEmpty:
                    return "The table is empty.";
                case ValidationError.SinglePair:
                    return "The table only has one data pair. Need to enter two or more pairs to create a valid table.";
                case ValidationError.XNegative:
                    return "One or more values on input side of table are negative.";
                case ValidationError.DuplicateXVal:
                    return "There are two input values that are the same.  Each input value must be unique.";
                case ValidationError.ResOhmsInvalidNum:
                    return "Entered invalid number for the 4-20mA resister resistance.";
                case ValidationError.ResOhmsLow:
                case ValidationError.ResOhmsHigh:
                    return "4-20mA resister value must be between 1 and 1000 Ohms.";
                case ValidationError.XvalSaturated:
                    return "At least two input values need to be within the range of what the sender input can measure.";
                case ValidationError.YUnder:
                    return "One or more values on the output side of the table are below the minimum allowed value.";
                case ValidationError.YOver:
                    return "One or more values on the output side of the table are above the maximum allowed value.";
                default:
                    return ERROR_MSG;
            }
        }        // ErrMsg
        private void ConvertUnitsPopup(String OldUnit, String NewUnit)
        {
            // Blocks on a Yes/No box; No keeps the numbers as typed and only the unit changes.
            MessageBoxResult Res = MessageBox.Show("Do you wish to convert the outputs to this unit?", "Unit Conversion", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (Res == MessageBoxResult.Yes)
            {
                ConvertUnits(OldUnit, NewUnit);
            }
        }        // ConvertUnitsPopup
        private void ConvertUnits(String OldUnit, String NewUnit)
        {
            // Convert the units to the new unit type.
            for (Int32 i = 0; i < _Pairs.Count; i++)
            {
                // Pairs with an invalid Y value are left untouched. Converted values are cut to 7
                // characters, e.g. 37.77777777777778 is written as "37.7777".
                if (_Pairs[i].YValueIsValid)
                {
                    Double NewVal;
                    UnitConverter.ConvertUnits(_Pairs[i].YValue, OldUnit, NewUnit, out NewVal);
                    _Pairs[i].YInput = CreateStr(NewVal.ToString(), 7);
                }
            }
        }        // ConvertUnits
        /// <summary>
        /// Copies each pair's X and Y in list order into arrays, builds a table for the first
        /// supported input type with the selected units, adds the resistor when shown, then runs
        /// Process against the Y specs; callers read IsValid and Error afterwards.
        /// </summary>
        private SenderTable CreateUserTable()
        {
            // Create a new sender table from the input pairs.
            Int32 NumEntries = _Pairs.Count;
            Double[] XVals = new Double[NumEntries];
            Double[] YVals = new Double[NumEntries];
            for (Int32 i = 0; i < NumEntries; i++)
            {
                XVals[i] = _Pairs[i].XValue;
                YVals[i] = _Pairs[i].YValue;
            }

            SenderTable Table =
                new SenderTable(_SupportedTypes[0].InputType,
                    _YvalUnitType,
                    _XaxisUnitsSelectedItem,
                    _YaxisUnitsSelectedItem,
                    XVals, YVals,
                    XVals.Length,
                    _SupportedTypes);

            if (Is4to20mAResistorVisible)
            {
                // Convert.ToInt32 relies on OkApplyAction having already passed this text through
                // CurResistorValidate.
                Table.InsertResistorValue(Convert.ToInt32(_CurrentRes));
            }
            Table.Process(_YvalSpecs);

            return Table;
        }        // CreateUserTable
        private void CmdAddNewDataPair()
        {
            // Add a new data pair.
            _Pairs.Add(new DataPairView(_Pairs.Count + 1, this));
            // New pairs take position Count+1; reaching 15 pairs disables the add command.
            if (_Pairs.Count >= MAX_TABLE_SIZE)
            {
                _CAddNewDataPair.CanExecute = false;
            }
        }        // CmdAddNewDataPair
        /// <summary>
        /// Returns at most MaxLength leading characters; null stays null and shorter strings are
        /// returned whole.
        /// </summary>
        private String CreateStr(String NumStr, Int32 MaxLength)
        {
            // Fool proof the string.
            if (NumStr == null)
                return null;
            return NumStr.Substring(0, Math.Min(NumStr.Length, MaxLength));
        }        // CreateStr
        #region IDataPairHolder members
        public void RemoveRequest(DataPairView DataPairToRemove)
        {
            // Logs when the pair is not in the collection.
            Int32 Index = _Pairs.IndexOf(DataPairToRemove);
            if (Index < 0)
                Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.API_PARAM, 0, "SenderUtilityView>RemoveRequest: pair not found.");

            _Pairs.Remove(DataPairToRemove);

            // Renumbers the pairs after the removed one so positions stay 1..Count; e.g. removing
            // position 2 of 4 turns the former 3 and 4 into 2 and 3.
            for (Int32 i = Index; i < _Pairs.Count; i++)
            {
                if (_Pairs[i] == null)
                    Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.API_PARAM, 0, "SenderUtilityView>RemoveRequest: pair at {0} is null.", i);
                _Pairs[i].Position = i + 1;
            }
            // Dropping below 15 pairs re-enables adding.
            if (_Pairs.Count < MAX_TABLE_SIZE)
            {
                _CAddNewDataPair.CanExecute = true;
            }
        }        // RemoveRequest
        public Boolean CheckXValue(DataPairView DataPair, Double XValue)
        {
            // Only negative inputs are rejected; zero is accepted.
            if (XValue < 0)
                return false;

            return true;
        }        // CheckXValue
        public Boolean CheckYValue(DataPairView DataPair, Double YValue)
        {
            // Looks up the limits for the current Y unit type and selected unit, converts the
            // value into the spec's unit when they differ, and accepts it when it lies within Min
            // and Max inclusive.
            RoYValSpec Spec = _YvalSpecs.GetYValueSpec(_YvalUnitType, _YaxisUnitsSelectedItem);
            Double CompYvalue = YValue;
            if (_YaxisUnitsSelectedItem != Spec.Unit)
            {
                UnitConverter.ConvertUnits(YValue, _YaxisUnitsSelectedItem, Spec.Unit, out CompYvalue);
            }
            if (CompYvalue < Spec.Min)
                return false;
            if (CompYvalue > Spec.Max)
                return false;
            return true;
        }        // CheckYValue
        #endregion IDataPairHolder members

        private readonly Command _CAddNewDataPair = null;
        private readonly ObservableCollection<DataPairView> _Pairs = new ObservableCollection<DataPairView>();
        private Window _Win = null;
        /// <summary>
        /// Null until a table is loaded or accepted; while null, IsChanged always reports a change.
        /// </summary>
        private SenderTable _OriginalSender = null;
        private String _YvalUnitType = null;
        /// <summary>
        /// Entry 0 decides the input type, the X units and the resistor visibility.
        /// </summary>
        private List<AnalogInputType> _SupportedTypes = null;
        private SenderYValSpecs _YvalSpecs = null;
        private List<String> _XaxisUnitsList;
        private String _XaxisUnitsSelectedItem = null;
        private List<String> _YaxisUnitsList;
        private String _YaxisUnitsSelectedItem = null;
        private Boolean _ApplyIsChecked = false;
        private Boolean _OkIsChecked = false;
        private Boolean _CancelIsChecked = false;
        private String _MsgText = null;
        /// <summary>
        /// Resistor text shown until a loaded table supplies a positive value.
        /// </summary>
        private String _CurrentRes = "240";
    }    // SenderUtilityView
}
