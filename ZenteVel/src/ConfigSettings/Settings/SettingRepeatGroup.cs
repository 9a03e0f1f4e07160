/*
 * Manages a variable-length list of repeated setting items, each with its own host and a 1-based
 * position, up to a maximum supplied by the setting source. Init must run first: it fetches the
 * maximum count, the position handler and the filler from the source. Items arrive in one of two
 * ways. Update(byte[]) slices device data into fixed-size records and skips filler records.
 * Update(SetInfo, Settings) rebuilds items from flattened, position-suffixed keys in a settings
 * file. GetLowLevelData and GetSettingsDictionary write the items back out in those two forms. The
 * last unit-system choices are stored and reapplied to every item created later, and the add
 * command stays enabled only while the item count is below the maximum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.ConfigSettings.Settings.Repeat;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.Units;
using ZalnoRix.Main;

namespace ZenteVel.ConfigSettings.Settings
{
    using Settings = ZenteVel.Setting.Settings;

    public class SettingRepeatGroup : ConfigUiItem, ISettingInit, ISettingsGetDictionary, ISettingsGetData, ISettingsUpdate,
        IGetVal, ISetVal, ISetRepeatParent, IActChangeUnitSystem 
    {
        #region "Fields"

        /// <summary>
        /// Set in Init from the source; it caps the item count and sizes the low-level buffer as
        /// _MaxNumOfItems * _ItemDataSize.
        /// </summary>
        private int _MaxNumOfItems;
        /// <summary>
        /// -1 means not yet fetched; GetLowLevelData and Update(byte[]) read it lazily from Util on
        /// first use.
        /// </summary>
        private int _ItemDataSize = -1;
        /// <summary>
        /// Kept in insertion order, not position order; each item carries its own 1-based Position,
        /// which GetSettingsDictionary and GetLowLevelData use to place it.
        /// </summary>
        private readonly List<SettingRepeatGroupItem> _Items = new List<SettingRepeatGroupItem>();

        /// <summary>
        /// Maps positions when items are added, removed or read from the device; _FillHandler
        /// pre-fills write buffers and recognises empty (filler) records on read.
        /// </summary>
        private IRepeatTypeHandler _Handler;
        private IRepeatGrpFill _FillHandler;

        /// <summary>
        /// Last unit choices passed to ChangeUserUnitSystem and ChangeInternalUnitSystem, replayed
        /// onto items created afterwards so that new items match existing ones.
        /// </summary>
        private UnitSystem _UserUnitSystem;
        private bool _UserConvertUnits;
        private UnitSystem _InternalUnitSystem;
        private bool _InternalConvertUnits;

        private readonly Command _CAddGroupedSettingsItem;

        #endregion

        #region "Constructors"

        public SettingRepeatGroup()
            : base()
        {
            this._CAddGroupedSettingsItem = new Command(CmdAddGroupedSettingsItem, true);
        }

        #endregion

        #region "Properties"

        /// <summary>
        /// Each get returns a new list, so adding to or removing from the result leaves _Items
        /// unchanged; use Remove or the add command instead.
        /// </summary>
        public List<SettingRepeatGroupItem> GroupSettingsItems =>
            new List<SettingRepeatGroupItem>(this._Items);

        public Command CAddGroupedSettingsItem
        {
            get
            {
                return this._CAddGroupedSettingsItem;
            }
        }

        /// <summary>
        /// Casts the common setting source on each access; it throws InvalidCastException if the
        /// source does not implement IRepeatGrpUtil.
        /// </summary>
        private IRepeatGrpUtil Util
        {
            get
            {
                return (IRepeatGrpUtil)this._SetSrc;
            }
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Appends directly, without reapplying unit settings or raising a property change; it only
        /// disables the add command once the maximum is reached.
        /// </summary>
        public void TestAdd(SettingRepeatGroupItem Item)
        {
            this._Items.Add(Item);

            // If it is at max number, disable the command for adding new group items.
            if (this._Items.Count >= this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = false;
            }
        }

        private void CmdAddGroupedSettingsItem()
        {
            // Passes the positions already in use and the maximum to the handler, which calls back
            // NewItemsToAdd with the positions to create.
            this._Handler.OnAddItem(this._Items.Select(p => p.Position).ToList(), this._MaxNumOfItems,
                this._Host.UiCulture, new System.Action<List<int>>(NewItemsToAdd));
        }

        private void NewItemsToAdd(List<int> Positions)
        {
            for (int i = 0; i < Positions.Count; i++)
            {
                // Each new item gets its own host built for its position, and then receives the
                // stored internal and user unit settings.
                var item = new SettingRepeatGroupItem(this, Util.CreateHost(this._Host.GetIFindControl(), Positions[i]),
                    Positions[i]);
                this._Items.Add(item);
                ChangeInternalUnitsForItem(item, this._InternalUnitSystem, this._InternalConvertUnits);
                ChangeUserUnitsForItem(item, this._UserUnitSystem, this._UserConvertUnits);
            }

            // If it is at max number, disable the command for adding new group items.
            if (this._Items.Count >= this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = false;
            }

            NotifyPropertyChanged("GroupSettingsItems");
        }

        public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
        {
            // The maximum, handler and filler fetched below are needed by GetLowLevelData, both
            // Update overloads and the add command, so Init must come before any of them.
            base.Init(Host, Parent, DataSource);

            this._MaxNumOfItems = Util.MaxNumberOfItems();
            this._Handler = Util.GetSubTypeHandler();
            this._FillHandler = Util.GetFill(this._Host.GetIFindControl());

            return;
        }

        public bool CanWrite(bool SingleWrite)
        {
            return true;
        }

        public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
        {
            if (_ItemDataSize < 0)
            {
                this._ItemDataSize = Util.ItemDataSize();
            }
            
            // The buffer covers every slot, not only the filled ones: with a maximum of 10 and a
            // record size of 16 it is 160 bytes, and slots without an item keep the filler bytes
            // written next.
            var dataList = new byte[_MaxNumOfItems * _ItemDataSize];

            // Fill the entire list with the fill bytes.
            _FillHandler.Fill(dataList);

            // Copy each item over.
            if (this._Items.Count != 0)
            {
                foreach (var item in this._Items)
                {
                    var singleItemData = item.Host.GetInfoForWrite(null);
                    singleItemData.Format(false);
                    var array = singleItemData.ConvertToByteArray();
                    // Slots are addressed by position: position 3 with a record size of 16 starts
                    // at byte 32.
                    var offset = ((item.Position - 1) * _ItemDataSize);

                    // A length mismatch is only logged; the copy still runs, so a shorter record
                    // leaves filler in the rest of its slot.
                    if (array.Length != _ItemDataSize)
                    {
                        Log.Logger.LogEvent(LogEventType.Critical, 0,
                            "SettingRepeatGroup>GetLowLevelData: The item data length != _ItemDataSize for {0} at address {1}.",
                            this._Key, offset);
                    }

                    try
                    {
                        Array.Copy(array, 0, dataList, offset, array.Length);;
                    }
                    catch (ArgumentException)
                    {
                        Log.Logger.LogEvent(LogEventType.Critical, 0,
                            "SettingRepeatGroup>GetLowLevelData: Array.Copy argument exception for {0} at address {1}. Source array length is {2}. Destination array length is {3}. The item data size is {4} and the max number of items is {5}.",
                            this._Key, offset, array.Length, dataList.Length, this._ItemDataSize, this._MaxNumOfItems);
                        // The exception is rethrown after logging, so the caller gets no partial
                        // buffer.
                        throw;
                    }
                    
                }
            }

            // Do not fill the buffer (ignore properly setup fillers).
            return new Tuple<byte[], byte[]>(dataList, null);
        }

        /// <summary>
        /// Writes the group entry (Key, Count, and, when items exist, ItemPositions, Children and
        /// ItemCount) plus one flattened entry per child setting. Count is the highest position,
        /// not the number of items. For example, items at positions 1 and 3 give Count "3" and
        /// ItemPositions "1,3", and slot 2 is filled from a template item. Update(SetInfo,
        /// Settings) reads this layout back.
        /// </summary>
        public void GetSettingsDictionary(ISettingsPopulate Populator)
        {
            if (Populator == null)
            {
                // This check runs first, so a null Populator throws before anything is written.
                throw new System.ArgumentNullException("Populator");
            }

            // With no items, groupMax stays 0 and the entry holds only Key and Count "0".
            var groupMax = 0;
            if (_Items.Count != 0)
            {
                groupMax = _Items.Max(x => x.Position);
            }

            var dict = new Dictionary<string, string>(2)
            {
                { "Key", this.Key },
                { "Count", groupMax.ToString(CultureInfo.InvariantCulture) },
            };

            if (groupMax > 0)
            {
                // Create an array to store the settings items in the order they are in the 
                // device.  This is the order they must be stored in within the groups.
                var settItems = new SettingRepeatGroupItem[groupMax];
                foreach (var item in this._Items)
                {
                    // Slot index is position minus one; if two items share a position, the later
                    // one in _Items takes the slot.
                    settItems[item.Position - 1] = item;
                }

                // If there are not enough items to fill up the settings file, then we need to create one
                // so that we can navigate the children each time it must be done since they are 
                // emptied before returning out to the caller.
                SettingRepeatGroupItem newItem = null;
                // The template item, hosted at position 1, is created only when there are gaps; it
                // supplies settings for every empty slot.
                if (this._Items.Count < groupMax)
                {
                    newItem = new SettingRepeatGroupItem(this, Util.CreateHost(this._Host.GetIFindControl(), 1), 1);
                }

                var subGroupStr = "";
                var subGroupCountStartStr = "";
                var itemPostionStr = "";
                for (int i = 0; i < groupMax; i++)
                {
                    Settings itemSettings;
                    if (settItems[i] != null)
                    {
                        itemSettings = settItems[i].Host.GetSettings();
                    }
                    else
                    {
                        itemSettings = newItem.Host.GetSettings();
                    }

                    // A child count is recorded for every slot, including gaps, so ItemCount lines
                    // up slot by slot with the Children list.
                    subGroupCountStartStr += itemSettings.Data.Count.ToString(CultureInfo.InvariantCulture) + ",";

                    // Only real items add a position, so ItemPositions can be shorter than
                    // ItemCount.
                    if (settItems[i] != null)
                    {
                        itemPostionStr += settItems[i].Position.ToString(CultureInfo.InvariantCulture) + ",";
                    }

                    foreach (var setting in itemSettings.Data)
                    {
                        // The slot number is appended to the child key, so "Gain" in slot 2
                        // becomes "Gain2", and the child dictionary's own Key entry is replaced in
                        // place before it is added.
                        var newKey = setting.Value["Key"] + (i + 1).ToString();
                        setting.Value.Remove("Key");
                        setting.Value.Add("Key", newKey);
                        Populator.AddSetting(newKey, setting.Value);
                        subGroupStr += newKey + ",";
                    }
                }

                itemPostionStr = itemPostionStr.TrimEnd(',');

                subGroupStr = subGroupStr.TrimEnd(',');
                subGroupCountStartStr = subGroupCountStartStr.TrimEnd(',');
                dict.Add("ItemPositions", itemPostionStr);
                dict.Add("Children", subGroupStr);
                dict.Add("ItemCount", subGroupCountStartStr);
            }

            Populator.AddSetting(this.Key, dict);
        }

        public bool CanDoDeviceUpdate()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds every item from raw device data made of consecutive fixed-size records. Record
        /// k (0-based) maps to position k+1, and records the filler recognises are skipped. For
        /// example, with a record size of 8 and 24 bytes whose first and third records are not
        /// filler, items are created at positions 1 and 3 before the handler remaps them.
        /// </summary>
        public void Update(Byte[] Data)
        {
            if (Data == null)
            {
                throw new ArgumentNullException("Data");
            }

            if (_ItemDataSize < 0)
            {
                this._ItemDataSize = Util.ItemDataSize();
            }

            // Clear out any existing items in the list.
            _Items.Clear();

            // Walk the list and find items not set to the filler.
            var filledPositions = new List<int>();
            var itemData = new List<byte[]>();
            // Data.Length is expected to be a whole multiple of _ItemDataSize; a trailing partial
            // record makes Array.Copy throw.
            for (int i = 0; i < Data.Length;)
            {
                var itemArray = new byte[_ItemDataSize];
                Array.Copy(Data, i, itemArray, 0, _ItemDataSize);

                //Check Item
                if (!_FillHandler.Check(i + 1, itemArray))
                {
                    filledPositions.Add((i / _ItemDataSize) + 1);
                    itemData.Add(itemArray);
                }

                i += _ItemDataSize;
            }

            // Pass the position through the positioner to get the user facing positions.
            filledPositions = _Handler.OnReadFromDevice(filledPositions);

            // For each item in the list, create a ConfigUiItem to maintain state.
            for (int i = 0; i < filledPositions.Count; i++)
            {
                // Each record is wrapped at offset 0 with its own length, so the item host reads
                // it as a standalone block.
                var data = new DataSegment(0, _ItemDataSize, itemData[i]);

                var item = new SettingRepeatGroupItem(this,
                    Util.CreateHost(this._Host.GetIFindControl(), filledPositions[i]), filledPositions[i]);

                // Convert it to a type of settings so that we can update the hosts.
                var dataMem = new Mem(data);
                item.Host.Update(dataMem);

                this._Items.Add(item);

                ChangeInternalUnitsForItem(item, this._InternalUnitSystem, this._InternalConvertUnits);
                ChangeUserUnitsForItem(item, this._UserUnitSystem, this._UserConvertUnits);
            }

            // If it is at max number, disable the command for adding new group items.
            if (this._Items.Count >= this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = false;
            }
            else
            {
                this._CAddGroupedSettingsItem.CanExecute = true;
            }

            // Force the UI update to fire after updating all items.
            NotifyPropertyChanged("GroupSettingsItems");
        }

        /// <summary>
        /// Rebuilds every item from a settings file entry in the layout that GetSettingsDictionary
        /// writes. It also accepts an older layout that has no Children entry, where child keys are
        /// the base keys plus the item number.
        /// </summary>
        public void Update(SetInfo Data, Settings FullSettingsData)
        {
            // Clear out any existing items in the list.
            _Items.Clear();

            var itemCount = 0;
            if (Data.IsEmpty)
            {
                // When the entry is absent, specific compatibility shim ids give fixed item
                // counts, and any other id leaves the count at zero.
                var shimId = Util.GetCompatibilityShimId();

                if (shimId == "TgDM1Msg")
                {
                    itemCount = 30;
                }
                else if (shimId == "TgDM1Hide")
                {
                    itemCount = 6;
                }
            }
            else
            {
                itemCount = Convert.ToInt32(Data["Count"], CultureInfo.InvariantCulture);
            }

            if (itemCount == 0)
            {
                // With no items, adding is allowed only if the group can hold any items at all.
                this._CAddGroupedSettingsItem.CanExecute = this._MaxNumOfItems > 0;
                NotifyPropertyChanged("GroupSettingsItems");
                return;
            }

            List<string> ChildrenSettingKeys = null;
            var ItemChildrenCounts = new List<int>();

            // The presence of Children marks the newer layout: a flat key list, plus per-slot
            // child counts in ItemCount used to split it.
            if (Data["Children"] != null)
            {
                ChildrenSettingKeys = new List<string>(Data["Children"].Split(','));
                var ItemChildrenCountsStr = new List<string>(Data["ItemCount"].Split(','));

                //convert from string to int
                foreach (string item in ItemChildrenCountsStr)
                {
                    ItemChildrenCounts.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
                }
            }

            List<int> ItemPositions;

            if (Data["ItemPositions"] != null)
            {
                ItemPositions = new List<int>();//uses actual positons that are assigned to the items
                var ItemPositionsStr = new List<string>(Data["ItemPositions"].Split(','));
                //convert from string to int
                foreach (string item in ItemPositionsStr)
                {
                    ItemPositions.Add(Convert.ToInt32(item, CultureInfo.InvariantCulture));
                }
            }
            else
            {
                // Without ItemPositions, items are assumed to sit at positions 1 through Count.
                ItemPositions = Enumerable.Range(1, itemCount).ToList();
            }

            //ensures that only the maximum number of items is created
            if (ItemPositions.Count > _MaxNumOfItems)
            {
                // The first _MaxNumOfItems positions are kept, in file order, and any extras are
                // dropped.
                ItemPositions = ItemPositions.ToArray().Take(_MaxNumOfItems).ToList();
            }

            //create item. Item creation differs between file version.
            GenerateItems(ItemPositions, ChildrenSettingKeys, ItemChildrenCounts, FullSettingsData);

            // If it is at max number, disable the command for adding new group items.
            if (this._Items.Count >= this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = false;
            }
            else
            {
                this._CAddGroupedSettingsItem.CanExecute = true;
            }

            NotifyPropertyChanged("GroupSettingsItems");

            return;
        }

        private void GenerateItems(List<int> ItemPositions, List<string> ChildrenSettingKeys, List<int> ItemChildrenCounts,
            Settings FullSettingsData)
        {
            for (var i = 0; i < ItemPositions.Count; i++)
            {
                //create child list as temp settings, so that updating the item is compatible with new mechanism.
                var formattedItemSettings = (ChildrenSettingKeys != null) ? 
                        GetItemSettings_New(ItemPositions[i], ChildrenSettingKeys, ItemChildrenCounts, FullSettingsData)
                        : GetItemSettings_Old(ItemPositions[i], Util.GetBaseSettingsKeys(), FullSettingsData);

                var item = new SettingRepeatGroupItem(this, Util.CreateHost(this._Host.GetIFindControl(), ItemPositions[i]), ItemPositions[i]);
                item.Host.Update(formattedItemSettings);
                this._Items.Add(item);

                ChangeInternalUnitsForItem(item, this._InternalUnitSystem, this._InternalConvertUnits);
                ChangeUserUnitsForItem(item, this._UserUnitSystem, this._UserConvertUnits);
            }
        }

        /// <summary>
        /// Finds an item's keys by summing the child counts of earlier slots. For example, with
        /// ItemCount "2,3,2" and position 3, the offset is 2+3=5 and two keys are taken. The
        /// position's digit count is then trimmed off each key, so "Gain3" becomes "Gain". The
        /// position is treated as a slot index, matching how GetSettingsDictionary numbers slots.
        /// </summary>
        private static Settings GetItemSettings_New(int ListPosition, List<string> ChildrenSettingKeys,
            List<int> ItemChildrenCounts, Settings FullSettingsData)
        {
            var offset = 0;

            for (var i = 0; i < ListPosition - 1; i++)
            {
                offset = offset + ItemChildrenCounts[i];
            }

            var subChildrenKeys = ChildrenSettingKeys.GetRange(offset, ItemChildrenCounts[ListPosition - 1]);

            var itemSettings = new Settings();
            foreach (String childKey in subChildrenKeys)
            {
                var setInfo = FullSettingsData[childKey];
                itemSettings.AddSetting(childKey.Substring(0, childKey.Length - ListPosition.ToString(CultureInfo.InvariantCulture).ToCharArray().Length), setInfo.Dict);
            }

            itemSettings.Add(new SettingsXmlInfo());

            return itemSettings;
        }

        //note: this will get obsolete.
        private static Settings GetItemSettings_Old(int ItemNum, List<string> Keys, Settings FullSettingsData)
        {
            // Base keys whose numbered setting has a null Dict are skipped, so the item gets only
            // the settings present in the file.
            var itemSettings = new Settings();

            foreach (string key in Keys)
            {
                //merge item key and numbering and get setting.
                var setInfo = FullSettingsData[key + ItemNum.ToString()];

                //copy setting to new item IF set info exists.
                if (setInfo.Dict != null)
                {
                    itemSettings.AddSetting(key, setInfo.Dict);
                }
            }

            itemSettings.Add(new SettingsXmlInfo());

            return itemSettings;
        }

        public Val GetVal(PropertyId Property)
        {
            // Only visibility is answered: it is Visible when _IsVisible is set and Hidden
            // otherwise; any other property returns null.
            if (Property == PropertyId.Standard_Visibility)
            {
                return new VisibilityVal((this._IsVisible) ? Visibility.Visible : Visibility.Hidden);
            }
            else
            {
                return null;
            }
        }

        // SetVal implements the command execution for this control.
        public bool SetVal(PropertyId Property, Val Value)
        {
            // Only the notify command is handled; the result is true if any child reports a
            // change, and any other property returns false.
            bool Result = false;

            if (Property == PropertyId.Command_Standard_Notify)
            {
                //call notification change for each child
                foreach(var item in _Items)
                {
                    Result |= Util.ChangeNotification(item.Host);
                }
            }

            return Result;
        }
        
        public void Remove(SettingRepeatGroupItem Item)
        {
            // After removal, the handler recomputes the positions of the remaining items; its
            // result is assigned back by index, so it must return one position per remaining item,
            // in _Items order.
            this._Items.Remove(Item);

            //ensure item is addable if cound drops below _MaxNumOfItems
            if (this._Items.Count < this._MaxNumOfItems)
            {
                this._CAddGroupedSettingsItem.CanExecute = true;
            }

            // Reposition the items and get their new values.
            var items = this._Handler.OnRemoveItem(this._Items.Select(p => p.Position).ToList());

            // Update the UI config items with the new positions.
            for (int i = 0; i < this._Items.Count; i++)
            {
                this._Items[i].Position = items[i];
            }

            // Force the UI update to fire after updating all items.
            NotifyPropertyChanged("GroupSettingsItems");
        }

        /// <summary>
        /// Stores the choice for items created later, then forwards it to each existing item; the
        /// result is true if any item reports a change.
        /// </summary>
        public bool ChangeInternalUnitSystem(UnitSystem System, bool DoConvert)
        {
            this._InternalUnitSystem = System;
            this._InternalConvertUnits = DoConvert;

            var bRetVal = false;

            foreach (var item in this._Items)
            {
                bRetVal |= ChangeInternalUnitsForItem(item, System, DoConvert);
            }

            return bRetVal;
        }

        private static bool ChangeInternalUnitsForItem(SettingRepeatGroupItem Item, UnitSystem System, bool DoConvert)
        {
            var bRetVal = false;
            // The visitor collects every setting under the item's host that supports unit systems.
            // Here the internal system is passed with conversion off, whatever DoConvert is.
            var settings = new SettingsThatSupportUnitSystem();

            Item.Host.Visit(settings);

            foreach (IActChangeUnitSystem item in settings.Settings)
            {
                bRetVal |= item.ChangeInternalUnitSystem(System, false);
            }

            return bRetVal;
        }

        public bool ChangeUserUnitSystem(UnitSystem System, bool DoConvert)
        {
            // Stored for items created later; unlike the internal path, DoConvert is passed
            // through to each setting.
            this._UserUnitSystem = System;
            this._UserConvertUnits = DoConvert;

            var bRetVal = false;

            foreach (var item in this._Items)
            {
                bRetVal |= ChangeUserUnitsForItem(item, System, DoConvert);
            }

            return bRetVal;
        }

        private static bool ChangeUserUnitsForItem(SettingRepeatGroupItem Item, UnitSystem System, bool DoConvert)
        {
            var bRetVal = false;
            var settings = new SettingsThatSupportUnitSystem();

            Item.Host.Visit(settings);

            foreach (IActChangeUnitSystem item in settings.Settings)
            {
                bRetVal |= item.ChangeUserUnitSystem(System, DoConvert);
            }

            return bRetVal;
        }

        #endregion
    }
}
