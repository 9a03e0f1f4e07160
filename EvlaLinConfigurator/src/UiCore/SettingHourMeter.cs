/*
 * A number setting that also holds a replaceable list of child UI items, returns that list from
 * GetChildren, and asks that its children show only their defaults.
 */
using System.Collections.Generic;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings;

namespace EvlaLinConfigurator.UiCore
{
  public class SettingHourMeter : SettingNumberBase, ISettingsChildren
  {
    private List<ConfigUiItem> _Children = new List<ConfigUiItem>();

    public List<ConfigUiItem> GetChildren()
    {
      return (_Children);
    }

    public List<ConfigUiItem> Children
    {
      get { return _Children; }
      set { _Children = value; }
    }

    public SettingsGroupDisplay GetDisplayFlags()
    {
      return (SettingsGroupDisplay.ChildrenShowDefaultOnly);
    }
  }
}
