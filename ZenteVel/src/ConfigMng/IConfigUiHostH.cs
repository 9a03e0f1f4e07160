/*
 * Declares a host chain node that can match a host object and return parent or host nodes.
 */
namespace ZenteVel.ConfigMng
{
    public interface IConfigUiHostH
    {
        bool IsMatch(object Host);
        IConfigUiHostH GetParent();
        IConfigUiHost GetHost();

        IConfigUiHostH GetParent(IConfigUiHost Host);
        IConfigUiHostH GetHostH(IConfigUiHost Host);
    }
}
