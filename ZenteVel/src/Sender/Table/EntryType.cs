/*
 * Table entry axis, X or Y; Xentry is the default.
 */
namespace ZenteVel.Sender.Table
{
    public enum EntryType
    {
        Xentry, // N
        Yentry  // M
    }
}
