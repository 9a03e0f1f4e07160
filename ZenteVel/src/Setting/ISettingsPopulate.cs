/*
 * Declares adding one setting by key with its string-to-string data.
 */
using System.Collections.Generic;

namespace ZenteVel.Setting
{
    public interface ISettingsPopulate
    {
        void AddSetting(string Key, Dictionary<string, string> Data);
    }
}
