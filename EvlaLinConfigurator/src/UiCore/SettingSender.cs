using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Memory;
using ZenteVel.Sender;
using ZenteVel.Sender.InputType;
using ZenteVel.Sender.Factory;
using ZenteVel.Sender.Table;
using ZenteVel.Setting;
using ZenteVel.Units;
using Visibility = System.Windows.Visibility;

namespace EvlaLinConfigurator.UiCore
{
    public class SettingSender : ConfigUiItem, ISettingInit, IEmptyAction, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IActChangeUnitSystem, IGetVal
    {
        public SettingSender() : base()
        {
            _UserTextView.Init(null, null, null);
            // The sender name is limited to 13 characters, the size sent to the device by
            // CreateByteArray.
            _UserTextView.MaxLength = 13;
            _UserTextView.UserName = "Name: ";
            _UserTextView.UserText = "Custom";
        }

        #region Public Data Members

        /// <summary>
        /// To Get Sender Data
        /// </summary>
        public SenderConfigXml SenderUtil
        {
            get { return (SenderConfigXml) _SetSrc; }
        }

        /// <summary>
        /// Method to set new input and do the neccessary updates. Called by the calling object...
        /// </summary>
        public bool EnableCheckbox
        {
            get { return _StoreSender; }
            set
            {
                // Returning on an unchanged value stops repeated view rebuilds from
                // UpdateUserView.
                if (value == _StoreSender)
                {
                    return;
                }
                _StoreSender = value;
                NotifyPropertyChanged("EnableCheckbox");
                UpdateUserView();
                NotifyPropertyChanged("NoInputSelErrorView");
                NotifyPropertyChanged("SenderTableUtilityView");
            }
        }

        /// <summary> 
        /// Notification on the checkbox select view for Input selection.
        /// </summary>
        public Visibility NoInputSelErrorView
        {
            get
            {
                if (!EnableCheckbox)
                {
                    return Visibility.Collapsed;
                }
                return _NoInputSelErrorView;
            }
            set
            {
                _NoInputSelErrorView = value;
                NotifyPropertyChanged("NoInputSelErrorView");
                NotifyPropertyChanged("SenderTableUtilityView");
            }
        }

        /// <summary>
        /// Method to get the no input selected Notifier (non-live related)
        /// </summary>
        public string NoInputSelErrorText
        {
            get
            {
                var key = _SenderXmlUtil.GetNoInputSelectedKey();
                return _Host.UiCulture.CultureSource.GetUserName(key);
            }
        }

        /// <summary>
        /// Method to select the sender for display to the user to enable UI editing.
        /// </summary>
        public Visibility SenderTableUtilityView
        {
            get
            {
                if (!EnableCheckbox)
                {
                    return Visibility.Collapsed;
                }
                // The table editor is hidden while the no-input error is shown, so only one of
                // them is visible at a time.
                if (_NoInputSelErrorView == Visibility.Visible)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Method to display the sender name
        /// </summary>
        public SettingText ContentView
        {
            get { return _UserTextView; }
        }

        /// <summary>
        /// Method to set Sender Type List (public interface)
        /// </summary>
        public List<SenderTypeListItem> SenderTypeList
        {
            get { return _SenderTypeList; }
            private set
            {
                _SenderTypeList = value;
                NotifyPropertyChanged("SenderTypeList");
            }
        }

        /// <summary>
        ///  Method to set Sender Type List Selection (public interface)
        /// </summary>
        public SenderTypeListItem SenderTypeSelectedItem
        {
            get { return _SenderTypeSelectedItem; }
            set
            {
                if ((value != _SenderTypeSelectedItem) && (value != null))
                {
                    _SenderTypeSelectedItem = value;
                    NotifyPropertyChanged("SenderTypeSelectedItem");
                    PopulateSenderSelection();
                }
            }
        }

        /// <summary>
        /// Method to set Y Axis Unit Type List (public interface)
        /// </summary>
        public List<MeasureTypeListItem> YaxisUnitTypeList
        {
            get { return _YaxisUnitTypeList; }
            private set
            {
                _YaxisUnitTypeList = value;
                NotifyPropertyChanged("YaxisUnitTypeList");
            }
        }

        /// <summary>
        ///  Method to set Y Axis Unit Type List Selection (public interface)
        /// </summary>
        public MeasureTypeListItem YaxisUnitTypeSelectedItem
        {
            get { return _YaxisUnitTypeSelectedItem; }
            set
            {
                if ((value != _YaxisUnitTypeSelectedItem) && (value != null))
                {
                    // A custom table built for another Y unit type is dropped when the unit type
                    // changes, so a table in the old unit cannot stay selected.
                    if (_CustomSender.Table != null)
                    {
                        if (_CustomSender.Table.YUnitType != value.YvalUnitType)
                        {
                            _CustomSender.Table = null;
                        }
                    }
                    _YaxisUnitTypeSelectedItem = value;
                    // Rebuilding the selections before the notification means listeners see a
                    // sender list that matches the new unit type.
                    PopulateSenderSelection();
                    NotifyPropertyChanged("YaxisUnitTypeSelectedItem");
                    Host.ChangeNotification(this);
                }
            }
        }

        /// <summary>
        ///  Method to show a specific  sender (public interface)
        /// </summary>
        public SenderListItem SenderSelectedItem
        {
            get { return _SenderSelectedItem; }
            set
            {
                if (value == _SenderSelectedItem)
                {
                    return;
                }
                if (value == null)
                {
                    return;
                }
                _SenderSelectedItem = value;
                NotifyPropertyChanged("SenderSelectedItem");
                // The factory always follows the selected item's table. For the empty Custom item
                // this table can be null.
                _SenderFactory.Table = _SenderSelectedItem.Table;
            }
        }

        /// <summary>
        /// Method to set Sender Selection List (public interface)
        /// </summary>
        public List<SenderListItem> SenderSelections
        {
            get { return _SenderSelections; }
            private set
            {
                _SenderSelections = value;
                NotifyPropertyChanged("SenderSelections");
            }
        }

        /// <summary>
        /// Method to get the text for in-editing button.
        /// </summary>
        public string EditButtonText
        {
            get { return "Edit"; }
        }

        /// <summary>
        /// Method to launch the sender utility view
        /// </summary>
        public bool EditButtonIsChecked
        {
            get { return _EditButtonIsChecked; }
            set
            {
                if (_EditButtonIsChecked != value)
                {
                    _EditButtonIsChecked = value;
                    // The Edit toggle is released when the editor closes.
                    NotifyPropertyChanged("EditButtonIsChecked");
                    if (_EditButtonIsChecked)
                    {
                        _view = new SenderUtilityView();
                        _view.Update += _view_Update;
                        _view.Close += _view_Close;
                        // An existing table opens for editing. Without one, the editor starts
                        // empty for the selected Y unit type and the filtered input types.
                        if (_SenderSelectedItem.Table != null)
                        {
                            _view.Open(_SenderSelectedItem.Table, _SenderXmlUtil.GetYValueSpecs());
                        }
                        else
                        {
                            _view.Open(_YaxisUnitTypeSelectedItem.YvalUnitType, _SelectedInputTypes, _SenderXmlUtil.GetYValueSpecs());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to access the SenderTable object from settings.
        /// </summary>
        internal SenderTable SelectedTable
        {
            get { return _SenderFactory.Table; }
        }

        /// <summary>
        /// Property to know if the current selection is Custom
        /// </summary>
        public bool IsCustomSender
        {
            get
            {
                if (_SenderSelectedItem == _CustomSender)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Class Overrides

        /// <summary>
        /// Init method.
        /// </summary>
        /// <param name="Host"></param>
        /// <param name="Parent"></param>
        /// <param name="DataSource"></param>
        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            _SenderXmlUtil = (SenderConfigXml) DataSource;
            base.Init(Host, Parent, DataSource);
            // The factory always starts in the EU unit system. Later system changes come through
            // ChangeInternalUnitSystem, which only ever sets the factory's internal unit system.
            _SenderFactory = SenderFactoryLib.Create(_SenderXmlUtil.GetSenderType(), _SenderXmlUtil.GetYValueSpecs(), UnitSystem.EU, _SenderXmlUtil, _SenderXmlUtil.GetTgProBigDataId());
            UpdateUserView();
        }

        /// <summary>
        /// This method gets called when there is a display index change notification.
        /// In this case, we are updating the display index request for the object, updating the user view, updating the view, and re-intializing this object.
        /// </summary>
        /// <param name="NewIndex">New display index</param>
        /// <returns></returns>
        public override bool ChangeDisplayIndex(string NewIndex)
        {
            if (DisplayIndex != NewIndex)
            {
                // The user view is refreshed before DisplayIndex changes, so this refresh still
                // sees the old index.
                UpdateUserView();
                DisplayIndex = NewIndex;
                _SenderXmlUtil.UpdateDisplayIndex(NewIndex);
                // Init runs again after the new index is written into the XML source, so the
                // factory is rebuilt against the updated display index.
                Init(_Host, _Parent, _SenderXmlUtil);
                return true;
            }
            return false;
        }

        #endregion

        #region private helper methods

        /// <summary>
        /// Method to initalize the drop boxes with the settings given.
        /// </summary>
        /// <param name="Table"></param>
        private void UpdateControls(SenderTable Table, StoreSenderRequestState StoreSenderState)
        {
            if (_SenderXmlUtil.GetAllInputInfo(_Host.GetIFindControl()) == null)
            {
                EnableCheckbox = false;
                return;
            }
            // The list boxes must be rebuilt before the matching below, because selecting from
            // them fills SenderSelections.
            SenderTypeListBoxSetup();
            YaxisUnitTypeListBoxInit();
            foreach (var item in SenderTypeList)
            {
                if (item.SensorType == Table.SensorType)
                {
                    SenderTypeSelectedItem = item;
                    break;
                }
            }
            foreach (var item in YaxisUnitTypeList)
            {
                if (item.YvalUnitType == Table.YUnitType)
                {
                    YaxisUnitTypeSelectedItem = item;
                    break;
                }
            }
            // Data read from the device carries no store flag. To recover the stock table's Key,
            // the table is matched by sDeviceKey against the stock list.
            if (StoreSenderState == StoreSenderRequestState.Unknown)
            {
                // if store sender unknown, try and find matching sender in sensor product table, and select it
                if (SenderSelections != null)
                {
                    foreach (var item in SenderSelections)
                    {
                        if (item.Table != null)
                        {
                            if (item.Table.sDeviceKey == Table.sDeviceKey)
                            {
                                Table.Key = item.Table.Key;
                                break;
                            }
                        }
                    }
                }
            }
            // A table with no Key counts as a custom table. It is placed in the Custom item
            // instead of being looked up in the stock list.
            if (string.IsNullOrEmpty(Table.Key))
            {
                _CustomSender.Table = Table;
                SenderSelectedItem = _CustomSender;
                _SenderFactory.Table = _SenderSelectedItem.Table;
            }
            else
            {
                foreach (var item in SenderSelections)
                {
                    if (item.Table != null)
                    {
                        if (item.Table.Key == Table.Key)
                        {
                            SenderSelectedItem = item;
                            break;
                        }
                    }
                }
            }
            if (SenderSelectedItem == null)
            {
                EnableCheckbox = false;
                return;
            }
            // The store checkbox is ticked only if the selected table's input type is among the
            // input types filtered for the current sender type. A settings file that says "false"
            // (DontStore) always leaves it unticked.
            foreach (var item in _SelectedInputTypes)
            {
                if ((SenderSelectedItem.Table.InputType.Key == item.Key) && (StoreSenderState != StoreSenderRequestState.DontStore))
                {
                    EnableCheckbox = true;
                    return;
                }
            }
            EnableCheckbox = false;
        }

        /// <summary>
        /// Method to initalize the drop boxes with the settings given.
        /// </summary>
        private void SenderTypeListBoxSetup()
        {
            var InputData = _SenderXmlUtil.GetAllInputInfo(_Host.GetIFindControl());
            if (InputData == null)
            {
                return;
            }
            // Each slot is a flag for one sender type: 0 = Resistance, 1 = Voltage, 2 = Current.
            // The slot order fixes the dropdown order, whatever order the inputs report.
            bool[] Present = new bool[3];
            foreach (var item in InputData)
            {
                switch (item.InputType)
                {
                    case SenderType.Resistance:
                        Present[0] = true;
                        break;
                    case SenderType.Voltage:
                        Present[1] = true;
                        break;
                    case SenderType.Current:
                        Present[2] = true;
                        break;
                }
            }
            var Types = new List<SenderTypeListItem>();
            if (Present[0])
            {
                Types.Add(new SenderTypeListItem(SenderType.Resistance, "Resistance"));
            }
            if (Present[1])
            {
                Types.Add(new SenderTypeListItem(SenderType.Voltage, "Voltage"));
            }
            if (Present[2])
            {
                Types.Add(new SenderTypeListItem(SenderType.Current, "4-20mA"));
            }
            SenderTypeList = Types;
            // With no earlier choice, the first available type is used. An earlier choice is kept
            // only if that type is still offered.
            if (SenderTypeSelectedItem == null)
            {
                SenderTypeSelectedItem = Types[0];
                return;
            }
            foreach (var item in Types)
            {
                if (item.SensorType == SenderTypeSelectedItem.SensorType)
                {
                    SenderTypeSelectedItem = item;
                    return;
                }
            }
            SenderTypeSelectedItem = Types[0];
        }

        /// <summary>
        /// Method to initalize the drop boxes with the settings given.
        /// </summary>
        private void YaxisUnitTypeListBoxInit()
        {
            var InputData = _SenderXmlUtil.GetYaxisUnitType();
            List<MeasureTypeListItem> Items = new List<MeasureTypeListItem>();
            foreach (var item in InputData)
            {
                Items.Add(new MeasureTypeListItem(item, item));
            }
            YaxisUnitTypeList = Items;
            // Same rule as the sender type list: keep the earlier unit type if it is still
            // offered, otherwise use the first.
            if (YaxisUnitTypeSelectedItem == null)
            {
                YaxisUnitTypeSelectedItem = Items[0];
                return;
            }
            foreach (var item in YaxisUnitTypeList)
            {
                if (item.YvalUnitType == YaxisUnitTypeSelectedItem.YvalUnitType)
                {
                    YaxisUnitTypeSelectedItem = item;
                    return;
                }
            }
            YaxisUnitTypeSelectedItem = Items[0];
        }

        /// <summary>
        /// Method to populate form based upon current knowledge of Factory and selections made.
        /// </summary>
        private void PopulateSenderSelection()
        {
            if (_YaxisUnitTypeSelectedItem == null)
            {
                return;
            }
            if (_SenderTypeSelectedItem == null)
            {
                return;
            }
            // Gather all the Input Defs supported from the sensor
            _SelectedInputTypes = FilterInputTypesByDropdown(_SenderXmlUtil.GetAllInputInfo(_Host.GetIFindControl()), _SenderTypeSelectedItem.SensorType);
            // Setup the table database definitions
            SenderTableDef SenderDatabaseDef = SenderTableDef.Create(_SenderXmlUtil.SenderTableAccess, _YaxisUnitTypeSelectedItem.YvalUnitType, _SelectedInputTypes, _SenderXmlUtil.GetYValueSpecs());
            // Lets Deal with custom senders
            if (_CustomSender.Table != null)
            {
                // possible new Unit System or resolution changes in the Input definition.
                _CustomSender.Table.AvailableInputTypes = _SelectedInputTypes;
                _CustomSender.Table.Process(_SenderXmlUtil.GetYValueSpecs());
                if (!_CustomSender.Table.IsValid)
                {
                    // Custom sensor is invalid, Clear it out.
                    _CustomSender.Table = null;
                }
            }
            _CustomSender.ListItemName = "Custom";
            _CustomSender.RefreshView();
            List<SenderListItem> SenderItems = SenderListItem.CreateItems(SenderDatabaseDef.FilteredSenderTables, Host);
            // The Custom entry is always appended last, after the filtered stock tables. So index
            // 0 is a stock table whenever any stock table exists.
            SenderItems.Add(_CustomSender);
            SenderSelections = SenderItems;
            if (SenderSelections == null)
            {
                return;
            }
            if (SenderSelections.Count == 0)
            {
                return;
            }
            // An empty Custom item or no selection falls back to the first entry. Otherwise the
            // selection is carried over by matching sDeviceKey.
            if (SenderSelectedItem == null || SenderSelectedItem.Table == null)
            {
                SenderSelectedItem = SenderSelections[0];
                return;
            }
            foreach (var item in SenderSelections)
            {
                if (item.Table != null)
                {
                    if (SenderSelectedItem.Table.sDeviceKey == item.Table.sDeviceKey)
                    {
                        SenderSelectedItem = item;
                        return;
                    }
                }
            }
            // If no item shares the old sDeviceKey, the first entry is chosen.
            SenderSelectedItem = SenderSelections[0];
        }

        /// <summary>
        /// event handler to update the loaded table.
        /// </summary>
        /// <param name="sender">new SenderTable</param>
        /// <param name="e">event args</param>
        void _view_Update(object sender, EventArgs e)
        {
            // The Update event delivers the edited table as the sender argument. It always becomes
            // the Custom entry and the active factory table.
            _CustomSender.Table = (SenderTable) sender;
            _SenderFactory.Table = _CustomSender.Table;
            SenderSelectedItem = _CustomSender;
            Host.ChangeNotification(this);
        }

        /// <summary>
        /// event handler to close the utility screen..
        /// </summary>
        /// <param name="sender">new SenderTable</param>
        /// <param name="e">event args</param>
        void _view_Close(object sender, EventArgs e)
        {
            // Unchecking first lets the next check create a fresh view. The handlers are then
            // detached so the closed view cannot update this object.
            EditButtonIsChecked = false;
            _view.Close -= _view_Close;
            _view.Update -= _view_Update;
        }

        /// <summary>
        /// Method to setup the view if enabled.
        /// </summary>
        private void UpdateUserView()
        {
            if (_SenderXmlUtil.GetAllInputInfo(_Host.GetIFindControl()) == null)
            {
                NoInputSelErrorView = Visibility.Visible;
                return;
            }
            NoInputSelErrorView = Visibility.Collapsed;
            // The lists are built only while storing is enabled. A hidden editor keeps its old
            // lists.
            if (_StoreSender)
            {
                // Setup the Unit Type List
                SenderTypeListBoxSetup();
                // Setup the list of Sensors to choose from.
                YaxisUnitTypeListBoxInit();
            }
        }

        /// <summary>
        /// Method to filter the list of input types to a specified sensor type.
        /// </summary>
        /// <param name="InputDefsSupportedByInput">Collection of input types supported by the input</param>
        /// <param name="SelectedInputType">Selected input type to filter by</param>
        /// <returns>Collection of input types filtered by selected type.</returns>
        private List<AnalogInputType> FilterInputTypesByDropdown(List<AnalogInputType> InputDefsSupportedByInput, SenderType SelectedInputType)
        {
            List<AnalogInputType> InputData = new List<AnalogInputType>();
            foreach (var item in InputDefsSupportedByInput)
            {
                if (item.InputType == SelectedInputType)
                {
                    InputData.Add(item);
                }
            }
            return InputData;
        }

        #endregion

        #region Callbacks (IEmptyAction, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate)

        /// <summary>
        /// Interface method to describe that an update occured to the setting.
        /// </summary>
        public bool EmptyAction(string Key)
        {
            UpdateUserView();
            return true;
        }

        /// <summary>
        /// Method to determine if the sender tables can be wrote.
        /// </summary>
        /// <param name="SingleWrite"></param>
        /// <returns></returns>
        public bool CanWrite(bool SingleWrite)
        {
            if (_SenderFactory == null)
            {
                return false;
            }
            if (!_StoreSender)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Method to get low level data.
        /// </summary>
        /// <param name="WriteData">Writeable memory.</param>
        /// <returns></returns>
        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            // CreateData returns true when the name cannot be encoded. In that case no data is
            // written and the first tuple item is null.
            var NameError = _SenderFactory.CreateData(_UserTextView.CreateByteArray(), _UserTextView.Checksum());
            byte[] DataOut = null;
            if (!NameError)
            {
                DataOut = _SenderFactory.SenderData;
            }
            return new Tuple<byte[], byte[]>(DataOut, null);
        }

        /// <summary>
        /// Interface method to get an dictionary key-value pair indexed by the key.
        /// </summary>
        /// <param name="Populator"></param>
        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            if (Populator == null)
            {
                throw new ArgumentNullException("Populator");
            }
            if (_SenderFactory == null)
            {
                // while null for specific object instances, it's valid for all instances to not recieve a table from input.
                return;
            }
            if (_SenderFactory.Table == null)
            {
                // Its to our understanding that this is ok.
                return;
            }
            // The capacity 13 equals the most keys added below, counting the optional
            // CurrentResistor.
            Dictionary<string, string> data = new Dictionary<string, string>(13);
            data.Add("Key", Key);
            // The flag is stored as lowercase "true" or "false". Update(SetInfo, Settings) reads
            // it back case-insensitively.
            data.Add("StoreSender", _StoreSender.ToString(new CultureInfo(string.Empty)).ToLowerInvariant());
            data.Add("SenderType", _SenderFactory.Table.InputTypeStr);
            data.Add("YvalUnitType", _SenderFactory.Table.YUnitType);
            data.Add("XvalUnit", _SenderFactory.Table.XUnit);
            data.Add("YvalUnit", _SenderFactory.Table.YUnit);
            // Only the first NumOfEntries values are joined. For example, 20-slot arrays with
            // NumOfEntries 3 give "0,10,20" and drop the unused slots.
            data.Add("Xvals", string.Join(",", ConvertToCultureInvariantString(_SenderFactory.Table.XValues), 0, SelectedTable.NumOfEntries));
            data.Add("Yvals", string.Join(",", ConvertToCultureInvariantString(_SenderFactory.Table.YValues), 0, SelectedTable.NumOfEntries));
            data.Add("NumOfEntries", _SenderFactory.Table.NumOfEntries.ToString(new CultureInfo(string.Empty)));
            data.Add("SenderName", _UserTextView.DisplayValueString);
            data.Add("SenderKey", _SenderFactory.Table.Key);
            data.Add("AnalogInputKey", _SenderFactory.Table.InputType.Key);
            // The resistor value is written only when positive, so tables without one leave the
            // key out.
            if (_SenderFactory.Table.CurrentResistorOhms > 0)
            {
                data.Add("CurrentResistor", _SenderFactory.Table.CurrentResistorOhms.ToString(new CultureInfo(string.Empty)));
            }
            Populator.AddSetting(Key, data);
        }

        /// <summary>
        /// Helper method to convert an double array to an localized string array.
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        private string[] ConvertToCultureInvariantString(double[] Data)
        {
            string[] Output = new string[Data.Length];

            for (int i = 0; i < Output.Length; i++)
            {
                // An empty culture name gives the invariant culture, so "1.5" is written with a
                // dot on any machine.
                Output[i] = Data[i].ToString(new CultureInfo(string.Empty));
            }
            return Output;
        }

        /// <summary>
        /// Interface method to determine if we can do an devce update.
        /// </summary>
        /// <returns></returns>
        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        /// <summary>
        /// Interface methof to update our internal state to the new value read from device.
        /// </summary>
        /// <param name="Data">Data to read from</param>
        public void Update(byte[] Data)
        {
            // CreateTable returning true leaves every control and the name unchanged.
            if (_SenderFactory.CreateTable(Data))
            {
                return;
            }
            UpdateControls(_SenderFactory.Table, StoreSenderRequestState.Unknown);
            if (_SenderFactory.SenderName != null)
            {
                // The name bytes are decoded as ASCII. When there is no name, the text is left
                // empty.
                _UserTextView.UserText = Encoding.ASCII.GetString(_SenderFactory.SenderName);
            }
            else
            {
                // Usesrs must have legacy sensors...
                _UserTextView.UserText = "";
            }
            Host.ChangeNotification(this);
        }

        /// <summary>
        /// Interface method to update our internal state to a new value read from a setting file.
        /// </summary>
        /// <param name="Data">Data from settings</param>
        /// <param name="FullSettingsData">Entire set of settings to get cross-ref data.</param>
        public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData)
        {
            if (Data.IsEmpty)
            {
                return;
            }
            // The AnalogInputKey from the file is used to find an input type only when the host
            // reports no input info.
            SenderTableFromSettings.CreateTable(Data, GetCompatibleAnlogInputTypes(Data["AnalogInputKey"]), _SenderFactory);
            _SenderFactory.Table.Process(_SenderXmlUtil.GetYValueSpecs());
            // An invalid table from the file clears the factory table and leaves the controls as
            // they were.
            if (!_SenderFactory.Table.IsValid)
            {
                _SenderFactory.Table = null;
                return;
            }
            StoreSenderRequestState StoreState;
            if (Data["StoreSender"].Equals("true", StringComparison.InvariantCultureIgnoreCase))
            {
                StoreState = StoreSenderRequestState.Store;
            }
            else
            {
                StoreState = StoreSenderRequestState.DontStore;
            }
            UpdateControls(_SenderFactory.Table, StoreState);
            // The factory name is decoded here without a null check, unlike the device path.
            _UserTextView.UserText = Encoding.ASCII.GetString(_SenderFactory.SenderName);
            Host.ChangeNotification(this);
        }

        /// <summary>
        /// Method to get a compatible Analog input type based on the Settings file passed in.
        /// Intent is to support earlier versions of RapidCfg.
        /// </summary>
        /// <param name="AnalogInputTypeInSettingsKey">AnalogInput type in old file.</param>
        private List<AnalogInputType> GetCompatibleAnlogInputTypes(string AnalogInputTypeInSettingsKey)
        {
            var InputTypes = _SenderXmlUtil.GetAllInputInfo(_Host.GetIFindControl());
            if (InputTypes == null)
            {
                // The single input type is built from the key in the file, so the table can still
                // be created without input info.
                AnalogInputType AnalogInput = _SenderXmlUtil.CreateAnalogInputType(AnalogInputTypeInSettingsKey);
                if (AnalogInput != null)
                {
                    InputTypes = new List<AnalogInputType>() { AnalogInput };
                }
            }
            return InputTypes;
        }

        #endregion

        #region Callbacks IActChangeUnitSystem

        public bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert)
        {
            // This returns true only when the internal system actually changes. The user unit
            // system is never handled here.
            if (_SenderFactory.InternalUnitSystem != System)
            {
                _SenderFactory.InternalUnitSystem = System;
                return true;
            }
            return false;
        }

        public bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert)
        {
            return false;
        }

        #endregion

        #region IGetVal Members

        /// <summary>
        /// Interface method to get property information from this object.
        /// </summary>
        /// <param name="Property"></param>
        /// <returns></returns>
        public Val GetVal(PropertyId Property)
        {
            switch (Property)
            {
                case PropertyId.Standard_Visibility:
                    return new VisibilityVal(_IsVisible ? ZenteVel.DataHandlers.Visibility.Visible : ZenteVel.DataHandlers.Visibility.Hidden);
                case PropertyId.Standard_Value:
                    if (_SenderFactory != null)
                    {
                        if (_SenderFactory.SenderName == null)
                        {
                            return null;
                        }
                        return new CultureStringVal(Encoding.ASCII.GetString(_SenderFactory.SenderName));
                    }
                    return null; 
                case PropertyId.Sender_YUnitType:
                    // "None" is reported when no table is active.
                    return new UnitTypeVal(_SenderFactory.Table == null ? "None" : _SenderFactory.Table.YUnitType); 
            }
            return null;
        }

        internal bool YUnitTypeEqual(string UnitsToCompare)
        {
            // A missing selection compares as the text "Null". So it matches only a caller passing
            // exactly "Null", with the same case.
            var str =  _YaxisUnitTypeSelectedItem == null ? "Null" : _YaxisUnitTypeSelectedItem.YvalUnitType;
            return str.Equals(UnitsToCompare, StringComparison.Ordinal); 
        }

        #endregion

        #region Private data members

        /// <summary>
        /// Internal view class.
        /// </summary>
        private SenderUtilityView _view;
        /// <summary>
        /// Local classes to perform Xml operations.
        /// </summary>
        private SenderConfigXml _SenderXmlUtil;
        /// <summary>
        /// Local classes to Set and store sender data.
        /// </summary>
        private ISenderTableFactory _SenderFactory;
        /// <summary>
        /// Private helper function to store the custom sender table.
        /// </summary>
        private SenderListItem _CustomSender = new SenderListItem();
        /// <summary>
        /// Private member to store the User Sender Display Name
        /// </summary>
        private SettingText _UserTextView = new SettingText();
        /// <summary>
        /// Private member to store user selected input types.
        /// </summary>
        private List<AnalogInputType> _SelectedInputTypes;
        /// <summary>
        /// Private member to track store sender checkbox state.
        /// </summary>
        private bool _StoreSender;
        /// <summary>
        /// Private member to store no input selected display error
        /// </summary>
        Visibility _NoInputSelErrorView;
        /// <summary>
        /// Memory to track if the sender controls are expanded.
        /// </summary>
        private bool _EditButtonIsChecked;
        /// <summary>
        /// Sender Type displayed
        /// </summary>
        private SenderTypeListItem _SenderTypeSelectedItem;
        /// <summary>
        /// List of different list types to choose from.
        /// </summary>
        private List<SenderTypeListItem> _SenderTypeList = new List<SenderTypeListItem>();
        /// <summary>
        /// Y Axis Unit Type
        /// </summary>
        private List<MeasureTypeListItem> _YaxisUnitTypeList;
        /// <summary>
        /// Y Axis Unit Type Selected Item
        /// </summary>
        private MeasureTypeListItem _YaxisUnitTypeSelectedItem;
        /// <summary>
        /// Selected sender item
        /// </summary>
        private SenderListItem _SenderSelectedItem;
        /// <summary>
        /// List of sender selections select back to the user.
        /// </summary>
        private List<SenderListItem> _SenderSelections;
        
        enum StoreSenderRequestState { Store, DontStore, Unknown };

        #endregion
    }

    public class DataPairView : ViewBase
    {
        /// <summary>
        /// An empty pair starts invalid, so XInput and YInput show the empty user text until a
        /// number is entered.
        /// </summary>
        public DataPairView(int Position, IDataPairHolder Parent)
        {
            Init();
            _Position = Position;
            _Parent = Parent;
            _xUserInput = "";
            _yUserInput = "";
        }

        /// <summary>
        /// A pair built from numbers starts valid. Its display comes from the values, not from the
        /// user text.
        /// </summary>
        public DataPairView(double XValue, double YValue, int Position, IDataPairHolder Parent)
        {
            Init();
            _Position = Position;
            _Parent = Parent;
            _xValue = XValue;
            _yValue = YValue;
            _IsXvalueValid = true;
            _IsYvalueValid = true;
            _IsXvalueANumber = true;
            _IsYvalueANumber = true;
        }

        #region Data Model functions
        /// <summary>
        /// X Input view
        /// </summary>
        public string XInput
        {
            get
            {
                // While invalid, the raw text is shown so the user can correct it. Once valid, the
                // parsed value is shown.
                if (!_IsXvalueValid)
                {
                    return _xUserInput;
                }
                // This cuts the text, it does not round. For example, 3.14159265 shows as
                // "3.14159". Large or exponent forms can lose digits.
                return Truncate(_xValue.ToString(), 7);
            }
            set
            {
                if (value != _xUserInput)
                {
                    _xUserInput = value;
                    ValidateXValue();
                    NotifyPropertyChanged("XInput");
                }
            }
        }

        /// <summary>
        /// Y Input view
        /// </summary>
        public string YInput
        {
            get
            {
                if (!_IsYvalueValid)
                {
                    return _yUserInput;
                }
                return Truncate(_yValue.ToString(), 7);
            }
            set
            {
                if (value != _yUserInput)
                {
                    _yUserInput = value;
                    ValidateYValue();
                    NotifyPropertyChanged("YInput");
                }
            }
        }

        /// <summary>
        /// Position Display
        /// </summary>
        public int Position
        {
            get { return _Position; }
            set
            {
                _Position = value;
                NotifyPropertyChanged("Position");
            }
        }

        /// <summary>
        /// Current XValue (as a double)
        /// </summary>
        public double XValue
        {
            get { return _xValue; }
        }

        /// <summary>
        /// Current YValue (as a double)
        /// </summary>
        public double YValue
        {
            get { return _yValue; }
        }

        /// <summary>
        /// XValueIsValid
        /// </summary>
        public bool XValueIsValid
        {
            get
            {
                return _IsXvalueValid;
            }
        }

        /// <summary>
        /// YValueIsValid
        /// </summary>
        public bool YValueIsValid
        {
            get
            {
                return _IsYvalueValid;
            }
        }

        /// <summary>
        /// IsValid
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (_IsXvalueValid && _IsYvalueValid)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsValidNumber
        {
            get
            {
                if (_IsXvalueANumber && _IsYvalueANumber)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// CRemoveDataPair
        /// </summary>
        public Command CRemoveDataPair
        {
            get { return _CRemoveDataPair; }
        }
        #endregion

        #region Private data
        /// <summary>
        /// "Backing" X-Input
        /// </summary>
        private string _xUserInput;
        /// <summary>
        /// "Backing" Y-Input
        /// </summary>
        private string _yUserInput;
        /// <summary>
        /// "Active" X-Value
        /// </summary>
        private double _xValue;
        /// <summary>
        /// "Active" Y-Value
        /// </summary>
        private double _yValue;
        /// <summary>
        /// Is XValue a Number.
        /// </summary>
        private bool _IsXvalueANumber;
        /// <summary>
        /// Is YValue a Number.
        /// </summary>
        private bool _IsYvalueANumber;
        /// <summary>
        /// Is XValue Valid.
        /// </summary>
        private bool _IsXvalueValid;
        /// <summary>
        /// Is YValue Valid.
        /// </summary>
        private bool _IsYvalueValid;
        /// <summary>
        /// Current position.
        /// </summary>
        private int _Position;
        /// <summary>
        /// Current Remove Data Pair Command
        /// </summary>
        private Command _CRemoveDataPair;
        /// <summary>
        /// Parent hold for data pair reference to store and manipulate validation information.
        /// </summary>
        private IDataPairHolder _Parent;
        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Private method to init the object
        /// </summary>
        private void Init()
        {
            _CRemoveDataPair = new Command(delegate { CmdRemoveDataPair(); }, true);
        }

        /// <summary>
        /// Private method to validate the x-value
        /// </summary>
        private void ValidateXValue()
        {
            double d;
            // TryParse uses the current culture. NaN is refused, so "NaN" never counts as a
            // number.
            if (double.TryParse(_xUserInput, out d) && (!double.IsNaN(d)))
            {
                _IsXvalueANumber = true;
                // The value is stored even when the parent rejects it, so XValue can hold a value
                // that is not valid.
                _xValue = d;
                if (_Parent.CheckXValue(this, d))
                {
                    // XValueIsValid is raised only on a change of state, to avoid repeated
                    // notifications on each keystroke.
                    if (!_IsXvalueValid)
                    {
                        _IsXvalueValid = true;
                        NotifyPropertyChanged("XValueIsValid");
                    }
                }
                else
                {
                    if (_IsXvalueValid)
                    {
                        _IsXvalueValid = false;
                        NotifyPropertyChanged("XValueIsValid");
                    }
                }
            }
            else
            {
                // Text that is not a number keeps the last parsed value in _xValue.
                _IsXvalueANumber = false;
                if (_IsXvalueValid)
                {
                    _IsXvalueValid = false;
                    NotifyPropertyChanged("XValueIsValid");
                }
            }
        }

        /// <summary>
        /// Private method to validate the y-value
        /// </summary>
        private void ValidateYValue()
        {
            double d;
            if (double.TryParse(_yUserInput, out d) && (!double.IsNaN(d)))
            {
                _IsYvalueANumber = true;
                // The same rule as X: the value is stored before the parent check.
                _yValue = d;
                if (_Parent.CheckYValue(this, d))
                {
                    if (!_IsYvalueValid)
                    {
                        _IsYvalueValid = true;
                        NotifyPropertyChanged("YValueIsValid");
                    }
                }
                else
                {
                    if (_IsYvalueValid)
                    {
                        _IsYvalueValid = false;
                        NotifyPropertyChanged("YValueIsValid");
                    }
                }
            }
            else
            {
                _IsYvalueANumber = false;
                if (_IsYvalueValid)
                {
                    _IsYvalueValid = false;
                    NotifyPropertyChanged("YValueIsValid");
                }
            }
        }

        /// <summary>
        /// Notify Method for remove data pair
        /// </summary>
        private void CmdRemoveDataPair()
        {
            _Parent.RemoveRequest(this);
        }

        /// <summary>
        /// Helper method to truncate a string by MaxCharacter Size
        /// </summary>
        /// <param name="Str">String to truncate</param>
        /// <param name="MaxChars">Maximum size of string</param>
        /// <returns>Truncated String</returns>
        private string Truncate(string Str, int MaxChars)
        {
            // A null or short string is returned as it is.
            if (Str == null || Str.Length <= MaxChars)
            {
                return Str;
            }
            return Str.Substring(0, MaxChars);
        }
        #endregion
    }
}
