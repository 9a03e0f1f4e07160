using System;

namespace EvlaLinConfigurator.UiCore
{
  /// <summary>
  ///   This is the class for the items stored in a setting list. In addition it also
  ///   keeps track of if the item is selected.
  /// </summary>
  public class SettingListItem : SettingListItemBase
  {
    /// <summary>
    ///   This tells the whether or not to disable this item displayed on the settings
    ///   window completely. If this value is true, then the associated entry will be
    ///   disabled (grayed out.) You can disable the entire list by setting the Disable
    ///   property in the setting or you can disable the children of an associated
    ///   setting by setting the ModifySetList Property in the setting.
    /// </summary>
    private bool _IsDisabled;

    /// <summary>
    ///   There may be cases where multiple entries in the SettingList may have the
    ///   same display text, but different values. You cannot mark those two entries
    ///   since the display text is the same. In this case we can set an alias so that the entries
    ///   are different. This value is only used internally by the software and will never be display.
    /// </summary>
    private string _Alias;

    /// <summary>
    ///   This action tells the list which item just got selected
    /// </summary>
    private Action<string, bool> _SelectionChangedAction;

    /// <summary>
    /// Used internally to tell apart entries with the same display text; it is never displayed.
    /// </summary>
    public string Alias
    {
      get { return _Alias; }
      set { _Alias = value; }
    }

    public bool IsDisabled
    {
      get { return (_IsDisabled); }

      set
      {
        _IsDisabled = value;
        NotifyPropertyChanged("IsDisabled");
      }
    }

    /// <summary>
    /// Read-only inverse of IsDisabled.
    /// </summary>
    public bool IsEnabled
    {
      get { return (!_IsDisabled); }
    }

    /// <summary>
    /// The stored action is not invoked within this class; notifications use the base notifier set
    /// through SetNotifier.
    /// </summary>
    public void SetAction(Action<string, bool> SelectionChangedAction)
    {
      _SelectionChangedAction = SelectionChangedAction;
    }
  }
}
