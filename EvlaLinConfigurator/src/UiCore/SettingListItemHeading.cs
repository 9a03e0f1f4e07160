/*
 * A list entry used as a heading that adds nothing to SettingListItemBase.
 */
using ZenteVel.ConfigSettings.Settings;

namespace EvlaLinConfigurator.UiCore
{

  internal class SettingListItemHeading : SettingListItemBase
  {
  }
}
