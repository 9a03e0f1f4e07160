/*
 * Fixes the key type of the selectable list entry to string and passes all arguments through
 * unchanged.
 */
using System;

namespace ZenteVel.GUI.Common
{
    public class CustomListItemString : CustomListItem<string>
    {
        public CustomListItemString(string key, string displayStr, Action<string, bool> changeCallback) : base(key, displayStr, changeCallback)
        {
        }

    }
}
