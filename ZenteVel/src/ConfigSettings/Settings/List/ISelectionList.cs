/*
 * Declares access to a selection list's ListPair items: all of them, those matching given keys,
 * and a count.
 */
using System.Collections.Generic;

namespace ZenteVel.ConfigSettings.Settings.List
{
    public interface ISelectionList
    {
        IEnumerable<ListPair> GetAllItems();

        IEnumerable<ListPair> GetItems(List<string> Keys);

        int GetNumOfSettingListItems();
    }
}
