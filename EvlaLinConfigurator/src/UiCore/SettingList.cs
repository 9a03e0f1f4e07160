/*
 * Holds a single- or multiple-choice list setting: the keys currently selected, the keys hidden
 * from the picker, and a SelectionList registered at Init that reports the list's mode, exclusive
 * items, loners and empty selection. A candidate selection is built on a copy by
 * CheckAndMakeSelection, which applies single-mode replacement, loner rules and the
 * empty-selection default, then CheckSelections reports hidden, exclusive-elsewhere and over-limit
 * keys. MakeSelection commits the copy only when no Failure error is reported. Commits, device
 * reads, saved-setting loads and SetVal each replace _SelectedItems, rebuild the header text and
 * notify the host. Init must run first, since it creates the hidden list, utility and selection
 * list the other members use.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Action;
using ZenteVel.ConfigSettings.Evaluation;
using ZenteVel.DataHandlers;
using ZenteVel.GUI;
using ZenteVel.Utility;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.ConfigSettings.Settings.List;
using EvlaLinConfigurator.UiCore.Settings.List.Errors;

namespace EvlaLinConfigurator.UiCore
{
  /// <summary>
  ///   This is the class within the settings that derives from ConfigUiItem
  ///   and it's main purpose is to contain the list of options that the
  ///   user may have for a given settings and the mechanism for selecting those options.
  /// </summary>
  public class SettingList : ConfigUiItem, ISettingInit, ISettingsGetData, ISettingsGetDictionary, ISettingsUpdate, IGetVal, ISetVal
  {
    /// <summary>
    /// Set in Init by casting the DataSource; supplies the enabled defaults, maximum count, list
    /// type, block size, list constant, modify list and disabled item.
    /// </summary>
    private ListUtility _ListUtil;
    /// <summary>
    /// Obtained from SelectionListGroup.Register in Init; lets this list ask which other list
    /// already selects an exclusive key.
    /// </summary>
    private SelectionList _SelLst;

    /// <summary>
    ///   This is the list of items that the user actually selected. But this need not
    ///   be mutually exclusive list. It may or may not be. The SelectionList class
    ///   contains the true SelectionList.
    /// </summary>
    private List<string> _SelectedItems;

    /// <summary>
    /// Keys stripped from the selection window and flagged by CheckSelections; changed by Hide and
    /// Show modifiers and recreated empty on every Init.
    /// </summary>
    private List<string> _HiddenItems;

    /// <summary>
    ///   This should be same as the SelectionList. But it may NOT be. This is the item
    ///   list that the user selected. But this need not be a exclusive list, such that if he
    ///   selects a certain item it deselects the first one
    /// </summary>
    public List<string> SelectedItems
    {
      get { return (_SelectedItems); }
    }

    public ListUtility ListUtil
    {
      get { return (_ListUtil); }
    }

    public SelectionList SelLst
    {
      get { return (_SelLst); }
      set { _SelLst = value; }
    }

    private string _SelectionText;
    /// <summary>
    /// Zero or less turns the count check in CheckSelections off.
    /// </summary>
    private int _MaxAllowedSelections;

    public string SelectionText
    {
      get { return (_SelectionText); }
    }

    private Command _CSetListOpenView;

    public Command CSetListOpenView
    {
      get { return (_CSetListOpenView); }
    }

    public SettingList()
    {
      // Binds the open-view command to CmdSetListOpenView, which builds and shows the selection
      // window.
      _CSetListOpenView = new Command(CmdSetListOpenView, true);
    }

    /// <summary>
    /// Rebuilds the given collection in place: each key is added as selected in turn, so a
    /// single-mode list keeps only the last key and loner rules apply. Each pass overwrites
    /// errorResult, so only the errors from the last CheckAndMakeSelection call are returned.
    /// Example: {"A","B"} on a single-mode list ends as {"B"}.
    /// </summary>
    public IEnumerable<IListSettingError> CheckAndMakeSelections(ICollection<string> selectionsToCheck)
    {
      if (selectionsToCheck == null)
      {
        throw new ArgumentNullException(nameof(selectionsToCheck));
      }

      List<string> newSelection = new List<string>();
      IEnumerable<IListSettingError> errorResult = new List<IListSettingError>();
      if (selectionsToCheck.Count == 0)
      {
        // An empty input takes the null-key path, which skips add and remove but still fills in
        // the empty-selection default and runs the checks.
        errorResult = CheckAndMakeSelection(null, null, newSelection);
      }
      else
      {
        foreach (string selection in selectionsToCheck)
        {
          errorResult = CheckAndMakeSelection(selection, true, newSelection);
        }
      }

      // Clear then refill so the caller's own collection ends up holding the adjusted selection.
      selectionsToCheck.Clear();
      foreach (string sel in newSelection)
      {
        selectionsToCheck.Add(sel);
      }

      return (errorResult);
    }

    /// <summary>
    /// Edits currentSelections in place: a null isSelected only applies the empty default and
    /// checks, true adds the key (replacing everything in single mode, applying loner rules in
    /// multiple mode), false removes it. The errors are computed on a snapshot copy of the result.
    /// </summary>
    public IEnumerable<IListSettingError> CheckAndMakeSelection(string itemKey, bool? isSelected, ICollection<string> currentSelections)
    {
      if (currentSelections == null)
      {
        throw new ArgumentNullException(nameof(currentSelections));
      }

      if (isSelected.HasValue)
      {
        if (isSelected.Value)
        {
          if (_SelLst.GetSelListType() == System.Windows.Controls.SelectionMode.Single)
          {
            // The clear is important. Otherwise two things can get put into the
            // current selections.
            currentSelections.Clear();
            currentSelections.Add(itemKey);
          }
          else
          {
            currentSelections.Add(itemKey);
            // Loner handling runs after the add so that choosing a loner can clear everything
            // except the key just added.
            ProcessLoners(itemKey, currentSelections);
          }
        }
        else
        {
          currentSelections.Remove(itemKey);
        }
      }

      // When nothing is left, the list's empty selection is added instead, so the result is empty
      // only if GetEmptySelection returns no keys.
      if (currentSelections.Count == 0)
      {
        EmptySelections(currentSelections);
      }

      return (CheckSelections(new List<string>(currentSelections)));
    }

    /// <summary>
    /// Collects every problem instead of stopping at the first: a hidden key, an exclusive key
    /// already selected by another list, and a count above the maximum. NoErrors decides from each
    /// entry's Err value alone.
    /// </summary>
    public IEnumerable<IListSettingError> CheckSelections(IEnumerable<string> currentSelections)
    {
      if (currentSelections == null)
      {
        throw new ArgumentNullException(nameof(currentSelections));
      }

      Collection<IListSettingError> result = new Collection<IListSettingError>();
      int currentSelectionsCount = 0;
      foreach (string itemKey in currentSelections)
      {
        if (_HiddenItems.Contains(itemKey))
        {
          result.Add(new ItemHiddenSettingListInfo(itemKey));
        }

        if (_SelLst.IsExclusive(itemKey))
        {
          string otherList = _SelLst.GetListThatSelectsListItem(itemKey, this);
          if (otherList != null)
          {
            result.Add(new ItemAlreadySelectedWarn(itemKey, otherList));
          }
        }

        currentSelectionsCount++;
      }

      // Example: a maximum of 2 with three keys adds one MoreThanMaxItemsSelectedError(3, 2); a
      // maximum of 0 skips the check.
      if (_MaxAllowedSelections > 0)
      {
        if (currentSelectionsCount > _MaxAllowedSelections)
        {
          result.Add(new MoreThanMaxItemsSelectedError(currentSelectionsCount, _MaxAllowedSelections));
        }
      }

      return (result);
    }

    /// <summary>
    /// Returns false and changes nothing when the given set equals the current one; otherwise
    /// stores a copy, passes each key to CrossListSel with its exclusive flag, rebuilds the header
    /// text and raises both notifications.
    /// </summary>
    public bool CommitSelection(ICollection<string> currentSelections)
    {
      bool result = false;
      if (currentSelections == null)
      {
        throw new ArgumentNullException(nameof(currentSelections));
      }

      if (ListSearch.IsEqual(currentSelections, _SelectedItems) == false)
      {
        _SelectedItems = new List<string>(currentSelections);

        result = true;

        foreach (string selection in currentSelections)
        {
          _SelLst.CrossListSel(selection, this, true, _SelLst.IsExclusive(selection));
        }

        // Update header text
        CreateHeaderText();
        NotifyPropertyChanged("SelectionText");
        Host.ChangeNotification(this);
      }

      return (result);
    }
    /// <summary>
    /// Returns false only when the request would not change membership; otherwise true, even when a
    /// Failure stops the commit.
    /// </summary>
    public bool MakeSelection(string ItemKey, bool IsSelected)
    {
      if (!IsSelected && !_SelectedItems.Contains(ItemKey))
      {
        return (false);
      }
      else if (IsSelected && _SelectedItems.Contains(ItemKey))
      {
        return (false);
      }

      // Works on a copy so a failed check leaves _SelectedItems untouched.
      List<string> SelList = new List<string>(_SelectedItems);

      if (NoErrors(CheckAndMakeSelection(ItemKey, IsSelected, SelList)))
      {
        CommitSelection(SelList);
      }

      return (true);
    }

    /// <summary>
    /// True when no entry has Err equal to ErrorType.Failure; entries with any other Err value
    /// pass, and an empty sequence returns true.
    /// </summary>
    public static bool NoErrors(IEnumerable<IListSettingError> ErrorList)
    {
      if (ErrorList == null)
      {
        throw new ArgumentNullException(nameof(ErrorList));
      }

      foreach (IListSettingError Error in ErrorList)
      {
        if (Error.Err == ErrorType.Failure)
        {
          return (false);
        }
      }

      return (true);
    }
    
    /// <summary>
    /// Re-runs Init with the same utility after the index changes, which resets the hidden keys and
    /// the selection to the enabled defaults and reapplies the modify list before the host is
    /// notified.
    /// </summary>
    public override bool ChangeDisplayIndex(string NewIndex)
    {
      if (NewIndex == DisplayIndex)
      {
        return (false);
      }

      _DisplayIndex = NewIndex;
      _ListUtil.UpdateDisplayIndex(NewIndex);
      Init(Host, Parent, _ListUtil);
      Host.ChangeNotification(this);
      return (true);
    }

    private void CmdSetListOpenView()
    {
      CreateListItemSelectionGui();
    }

    private void CreateListItemSelectionGui()
    {
      // Hidden keys are removed before the window is built, and the current selection is handed to
      // Show.
      List<SettingListItemBase> SettingItemList = RemoveHiddenItems(SelLst.ConstructListItems(this));
      ListSelectionView SelView = new ListSelectionView(this, _Host.UiCulture, SettingItemList);
      SelView.Show(_SelectedItems);
    }

    /// <summary>
    /// Edits the given list in place and returns it; for each hidden key only the first item with
    /// that key is removed.
    /// </summary>
    private List<SettingListItemBase> RemoveHiddenItems(List<SettingListItemBase> Items)
    {
      if (_HiddenItems.Count == 0)
      {
        return (Items);
      }

      foreach (string hiddenItem in _HiddenItems)
      {
        SettingListItemBase ApplicableItem = Items.Find(x => x.Key == hiddenItem);
        if (ApplicableItem != null)
        {
          Items.Remove(ApplicableItem);
        }
      }

      return (Items);
    }

    /// <summary>
    /// Maps the numeric list type to its encoder; type 3 also takes the list constant and type 4
    /// the block size, and any other type throws.
    /// </summary>
    private static Tuple<byte[], byte[]> GetInfoForWrite(List<string> SelectedItems, ISelectionList SelectionList, int Type, int BlockSize, int ListConst)
    {
      Tuple<byte[], byte[]> Result;
      switch (Type)
      {
        case 1: Result = Type1List.GetInfoForWrite(SelectedItems, SelectionList); break;
        case 2: Result = Type2List.GetInfoForWrite(SelectedItems, SelectionList); break;
        case 3: Result = Type3List.GetInfoForWrite(SelectedItems, SelectionList, ListConst); break;
        case 4: Result = Type4List.GetInfoForWrite(SelectedItems, SelectionList, BlockSize); break;
        default:
          throw new ArgumentOutOfRangeException(nameof(Type));
      }

      return (Result);
    }

    /// <summary>
    /// Decodes device bytes with the same type mapping, normalizes them through
    /// CheckAndMakeSelections, and falls back to the enabled defaults when a Failure is reported.
    /// </summary>
    private void Update(byte[] Data, ISelectionList SelectionList, int Type, int BlockSize, int ListConst)
    {
      List<string> newSelection = new List<string>();
      switch (Type)
      {
        case 1: newSelection = Type1List.Update(Data, SelectionList); break;
        case 2: newSelection = Type2List.Update(Data, SelectionList); break;
        case 3: newSelection = Type3List.Update(Data, SelectionList, ListConst); break;
        case 4: newSelection = Type4List.Update(Data, SelectionList, BlockSize); break;
        default:
          throw new ArgumentOutOfRangeException(nameof(Type));
      }

      // CheckAndMakeSelections rewrites newSelection in place, so single-mode and loner rules also
      // shape the decoded keys.
      if (!NoErrors(CheckAndMakeSelections(newSelection)))
      {
        // If we have any failures, we set the selection to the default selection
        newSelection = _ListUtil.GetEnabledDefaultSel();
      }

      // Only the stored keys, header text and host notification change here; CrossListSel is not
      // called on this path.
      if (!ListSearch.IsEqual(newSelection, _SelectedItems))
      {
        _SelectedItems = newSelection;
        CreateHeaderText();
        _Host.ChangeNotification(this);
      }
    }

    /// <summary>
    /// Joins the display names of the selected keys with ", "; once the text passes 35 characters
    /// it is cut to 35 and "..." is added, so it is at most 38 long. Without a UiCulture the
    /// previous text is kept.
    /// </summary>
    private void CreateHeaderText()
    {
      if (_Host.UiCulture == null)
      {
        return;
      }

      // Null rather than empty marks the first name so no leading comma is written; an empty
      // selection leaves the text null.
      _SelectionText = null;

      foreach (string selName in _SelectedItems)
      {
        if (_SelectionText != null)
        {
          _SelectionText += ", ";
        }

        _SelectionText += _Host.UiCulture.CultureSource.GetUserName(selName);
        if (_SelectionText.Length > 35)
        {
          _SelectionText = _SelectionText.Substring(0, 35);
          _SelectionText += "...";
          break;
        }
      }
    }

    /// <summary>
    /// Adds every key from the list's empty selection to the given collection.
    /// </summary>
    private void EmptySelections(ICollection<string> CurrentSelections)
    {
      List<string> DefSelList = _SelLst.GetEmptySelection();
      foreach (string DefSel in DefSelList)
      {
        CurrentSelections.Add(DefSel);
      }
    }

    /// <summary>
    /// In multiple mode, choosing a loner clears every other key so it stands alone; choosing any
    /// other key removes each loner already present. Example: with loners {N}, adding A to {N}
    /// gives {A}, and adding N to {A} gives {N}.
    /// </summary>
    private void ProcessLoners(string listItemKey, ICollection<string> currentSelectedItems)
    {
      List<string> LonerList = _SelLst.GetLoners();
      if (LonerList.Count == 0)
      {
        return;
      }

      if (LonerList.Contains(listItemKey))
      {
        currentSelectedItems.Clear();
        currentSelectedItems.Add(listItemKey);
      }
      else
      {
        foreach (string loner in LonerList)
        {
          if (currentSelectedItems.Contains(loner))
          {
            currentSelectedItems.Remove(loner);
          }
        }
      }
    }

    /// <summary>
    ///   This method initializes the ModifyList values, so that the SettingList
    ///   knows which selection elements to hide and which to show, by name. In
    ///   addition, it allows default values to be set
    /// </summary>
    private void InitModifyList()
    {
      ModifyList(_ListUtil.GetModifyList());
    }

    /// <summary>
    /// Applies every modifier of every item in order and returns true if any one of them changed
    /// something.
    /// </summary>
    private bool ModifyList(ModifySetListVal Val)
    {
      bool result = false;
      foreach (ModifyListItem ListItem in Val)
      {
        foreach (string modifier in ListItem.Modifiers())
        {
          result |= ProcessModifier(ListItem.Key, modifier);
        }
      }

      return (result);
    }

    /// <summary>
    /// Hide and Show only edit _HiddenItems; UnCheck and Check go through MakeSelection, so they
    /// are checked and committed like a user click. Any other modifier returns false.
    /// </summary>
    private bool ProcessModifier(string ItemKey, string modifier)
    {
      bool Result = false;
      switch (modifier)
      {
        case "Hide":
        {
          // Hide This Item
          if (!_HiddenItems.Contains(ItemKey))
          {
            _HiddenItems.Add(ItemKey);
            Result = true;
          }

          break;
        }

        case "Show":
        {
          // Show This Item
          if (_HiddenItems.Contains(ItemKey))
          {
            _HiddenItems.Remove(ItemKey);
            Result = true;
          }

          break;
        }

        case "UnCheck":
        {
          Result = MakeSelection(ItemKey, false);
          break;
        }

        case "Check":
        {
          Result = MakeSelection(ItemKey, true);
          break;
        }
      }

      return (Result);
    }
    
    /// <summary>
    /// _HiddenItems, _SelLst and _SelectedItems must all be set before InitModifyList, because
    /// Hide, Show, Check and UnCheck read and change them; the header text is built last from the
    /// final selection.
    /// </summary>
    public override void Init(IConfigUiHost Host, ConfigUiItem Parent, ISettingSourceCommon DataSource)
    {
      _HiddenItems = new List<string>();
      _ListUtil = (ListUtility)DataSource;
      _MaxAllowedSelections = _ListUtil.GetMaxItems();
      base.Init(Host, Parent, DataSource);

      // stuff specific to derived class
      _SelLst = SelectionListGroup.Register(this);
      // Each Init starts again from the enabled defaults, discarding any earlier selection.
      _SelectedItems = _ListUtil.GetEnabledDefaultSel();
      InitModifyList();
      CreateHeaderText();
    }

    public bool CanWrite(bool SingleWrite)
    {
      return (CanWriteCanUpdateHelper.CanWrite(_RwType, SingleWrite));
    }

    /// <summary>
    /// Encodes the current selection with the list type, block size and list constant read from the
    /// utility.
    /// </summary>
    public Tuple<byte[], byte[]> GetLowLevelData(Mem WriteData)
    {
      int type = _ListUtil.GetListType();
      int blockSize = _ListUtil.GetBlockSize();
      int listConst = _ListUtil.GetListConst();
      return (GetInfoForWrite(_SelectedItems, _SelLst, type, blockSize, listConst));
    }

    /// <summary>
    /// Stores the selection as comma-joined keys under "Value", the same form that Update(SetInfo,
    /// ...) and SetVal split on commas.
    /// </summary>
    public void GetSettingsDictionary(ISettingsPopulate Populator)
    {
      Dictionary<string, string> baseData = new Dictionary<string, string>(2)
      {
        { "Key", Key }, { "Value", String.Join(",", _SelectedItems) }
      };
      Populator.AddSetting(Key, baseData);
    }

    public bool CanDoDeviceUpdate()
    {
      return (CanWriteCanUpdateHelper.CanUpdate(_RwType));
    }

    /// <summary>
    ///   This method reads device data and processes it.
    /// </summary>
    public void Update(byte[] Data)
    {
      if (Data == null)
      {
        throw new ArgumentNullException(nameof(Data));
      }

      int type = _ListUtil.GetListType();
      int blockSize = _ListUtil.GetBlockSize();
      int listConst = _ListUtil.GetListConst();
      Update(Data, _SelLst, type, blockSize, listConst);
    }

    /// <summary>
    /// Loads a saved value: "true" or "false" in any case maps to the second or first list item,
    /// and other text is split on commas. Keys are resolved through SelLst.GetItems, and if none
    /// resolve the enabled defaults are used. An empty string gives an empty list, which is stored
    /// as is.
    /// </summary>
    public void Update(SetInfo Data, ZenteVel.Setting.Settings FullSettingsData)
    {
      if (Data.IsEmpty)
      {
        return;
      }

      string selectionsValue = Data["Value"];
      if (selectionsValue == null)
      {
        return;
      }

      List<string> selectionList = new List<string>(1);
      if (selectionsValue.Equals("true", StringComparison.OrdinalIgnoreCase) ||
          selectionsValue.Equals("false", StringComparison.OrdinalIgnoreCase))
      {
        // OfType drops heading entries, and the indexing below needs at least two SettingListItem
        // entries.
        List<SettingListItem> items = SelLst.ConstructListItems(this).OfType<SettingListItem>().ToList();
        if (selectionsValue.Equals("false", StringComparison.OrdinalIgnoreCase))
        {
          selectionList = new List<string>() { items[0].Key };
        }
        else
        {
          selectionList = new List<string>() { items[1].Key };
        }
      }
      else if (string.IsNullOrEmpty(selectionsValue) == false)
      {
        selectionList = new List<string>(selectionsValue.Split(','));
      }

      if (selectionList.Count > 0)
      {
        List<string> tempNames = new List<string>(selectionList.Count);
        foreach (ListPair listPair in _SelLst.GetItems(selectionList))
        {
          tempNames.Add(listPair.Key);
        }

        if (tempNames.Count == 0)
        {
          tempNames = _ListUtil.GetEnabledDefaultSel();
        }

        // Example: saved "A,X" where only A resolves becomes {"A"}.
        if (!ListSearch.IsEqual(tempNames, selectionList))
        {
          selectionList = tempNames;
        }
      }

      if (!ListSearch.IsEqual(selectionList, _SelectedItems))
      {
        _SelectedItems = selectionList;
        CreateHeaderText();

        _Host.ChangeNotification(this);
      }
    }

    /// <summary>
    /// Returns null for any property not listed here.
    /// </summary>
    public Val GetVal(PropertyId Property)
    {
      switch (Property)
      {
        case PropertyId.Standard_Visibility:
          return new VisibilityVal(_IsVisible ? Visibility.Visible : Visibility.Hidden);

        case PropertyId.Standard_IsDefaulted:
        {
          List<string> defSel = _ListUtil.GetEnabledDefaultSel();
          // Order-independent match: same count and every default present, so defaults {A,B} and
          // selection {B,A} count as defaulted.
          if (defSel.Count == _SelectedItems.Count && ListSearch.ContainsAll(_SelectedItems, defSel))
          {
            return new BoolVal(true);
          }

          return new BoolVal(false);
        }

        case PropertyId.Standard_Value:
          return new KeyVal(_SelectedItems);

        // Disabled means the selection is exactly the single disabled item.
        case PropertyId.Standard_IsDisabled:
        {
          string disItem = _ListUtil.GetDisabledListItem();
          if (_SelectedItems.Count == 1)
          {
            if (ListSearch.ContainsAll(_SelectedItems, new List<string>() { disItem }))
            {
              return new BoolVal(true);
            }
          }

          return new BoolVal(false);
        }
      }

      return null;
    }

    /// <summary>
    /// A string value is split on commas and passed straight to CommitSelection, without
    /// CheckAndMakeSelection.
    /// </summary>
    public bool SetVal(PropertyId prop, Val value)
    {
      switch (prop)
      {
        case PropertyId.Standard_Value:
        {
          if (value != null)
          {
            if (value.ValueType == ValType.String)
            {
              string newSelItems = (string)value.ValueObj;
              List<string> selItems = new List<string>(newSelItems.Split(','));
              return (CommitSelection(selItems));
            }
          }

          return false;
        }

        // Selects only the disabled item; returns false when the list has none or it is already
        // the sole selection.
        case PropertyId.Command_Standard_Disable:
        {
          string disItem = _ListUtil.GetDisabledListItem();
          if (disItem == null)
          {
            return false;
          }

          if (ListSearch.IsEqual(_SelectedItems, new List<string>() { disItem }))
          {
            return false;
          }

          _SelectedItems = new List<string>() { disItem };
          CreateHeaderText();
          NotifyPropertyChanged("SelectionText");
          _Host.ChangeNotification(this);
          return true;
        }

        // A value of any other Val type breaks out and returns false.
        case PropertyId.SettingList_ModifyList:
        {
          ModifySetListVal val = value as ModifySetListVal;
          if (val != null)
          {
            return ModifyList(val);
          }

          break;
        }
      }

      return false;
    }
  }
}
