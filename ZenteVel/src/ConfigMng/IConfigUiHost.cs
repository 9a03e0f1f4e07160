/*
 * Declares the host that config UI items report to: items send change notices and store requests,
 * find controls, and read its culture, mode, permission codes and theme.
 */
using System.Collections.ObjectModel;
using ZenteVel.GUI;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigMng
{
    public interface IConfigUiHost
    {
        UiCulture UiCulture { get; }
        bool ChangeNotification(ConfigUiItem Item);
        void RequestStore(ConfigUiItem Item);
        IFindControl GetIFindControl();
        void Visit(IVisitConfigHost IVisitor);
        bool IsAdvancedModeActive { get; }
        ReadOnlyCollection<int> ActivePermissionCodes { get; }
        string ThemeId { get; }
    }
}
