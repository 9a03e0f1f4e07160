/*
 * Declares the hooks a repeat group setting is built from: creating a host per index, change
 * notification from a child host, item count and per-item data size limits, a compatibility shim
 * id, base setting keys, a sub-type handler and a fill object bound to a parent control source.
 */
using System.Collections.Generic;
using ZenteVel.ConfigMng;
using ZenteVel.ConfigSettings.Management;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    public interface IRepeatGrpUtil
    {
        ICfgUiHostCons CreateHost(IFindControl IFindCtrl, int HostIndex);

        bool ChangeNotification(ICfgUiHostCons child);

        int MaxNumberOfItems();

        int ItemDataSize();

        string GetCompatibilityShimId();

        List<string> GetBaseSettingsKeys();

        IRepeatTypeHandler GetSubTypeHandler();

        IRepeatGrpFill GetFill(IFindControl ParentSource);
    }
}
