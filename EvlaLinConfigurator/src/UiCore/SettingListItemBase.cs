using System;
using ZenteVel.ConfigSettings.Settings;

namespace EvlaLinConfigurator.UiCore
{
  /// <summary>
  /// Base for the entries shown in the list selection window; each entry reports selection changes
  /// through the notifier.
  /// </summary>
  public class SettingListItemBase : ConfigUiItem
  {
    private Action<string, bool> _SelectionChanged;

    public SettingListItemBase()
    {
      // A no-op default means the notifier never has to be null-checked.
      _SelectionChanged = DummyAction;
    }

    private bool _IsSelected;

    public bool IsSelected
    {
      get { return _IsSelected; }

      set
      {
        // Setting the same value again raises no callback or change event.
        if (_IsSelected != value)
        {
          _IsSelected = value;
          _SelectionChanged(_Key, _IsSelected);
          NotifyPropertyChanged("IsSelected");
        }
      }
    }

    /// <summary>
    ///   This is used for create list item selection windows when
    ///   the item has already been checked.
    /// </summary>
    public void QuietChange(bool IsSelected)
    {
      // Updates the display without calling the selection notifier, so nothing is reported back to
      // the list.
      _IsSelected = IsSelected;
      NotifyPropertyChanged("IsSelected");
    }

    public void SetNotifier(Action<string, bool> Notifier)
    {
      _SelectionChanged = Notifier;
    }

    private void DummyAction(string dummy1, bool dummy2)
    {
      //this does nothing but prevents all the null checking
    }
  }
}
