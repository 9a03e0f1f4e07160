/*
 * Declares culture text lookups by key: user names singly or in bulk, long names and tooltip help,
 * plus the culture's info.
 */
using ZenteVel.Package.Culture;

namespace ZenteVel.Culture
{
    public interface ICultureSource
    {
        string GetMemMapUserName();

        string GetUserName(string key);

        string[] GetUserNames(string[] keys);

        string GetLongName(string key);

        string GetToolTipHelp(string key);

        CultureXmlInfo GetCultureInfo();
    }
}
