/*
 * Declares three contracts: a visitor that gets start, group-start, item, group-end and end
 * callbacks while a host's items are walked; a source of setting and full memory lists with a
 * checksum and its key; and a control lookup by key.
 */
using ZenteVel.Memory;
using ZenteVel.Memory.Checksum;
using ZenteVel.ConfigSettings.Settings;

namespace ZenteVel.ConfigMng
{
    public interface IVisitConfigHost
    {
        void VistedStarted(IConfigUiHost Host, ConfigXmlInfo ConfigInfo);
        void GroupStarted(ConfigUiItem Item);
        void Visit(ConfigUiItem Item);
        void GroupEnded(ConfigUiItem Item);
        void VisitEnded();
    }

    public interface ISettingMemMapSource
    {
        System.Collections.Generic.List<sMem> GetSettingMems();
        System.Collections.Generic.List<sMem> GetAllMems();
        IMemChecksum GetChecksum();
        string GetChecksumVerificationKey();
    }

    public interface IFindControl
    {
        object FindControl(string Key);
    }
}
