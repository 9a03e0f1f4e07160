/*
 * Treats repeat items as a plain 1..n sequence, renumbering on read and remove and appending the
 * next number straight to the caller's callback.
 */
using System.Collections.Generic;
using ZenteVel.GUI;
using System.Linq;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Handle a non-positional subtype
    /// </summary>
    public class NonPositionalSubType : IRepeatTypeHandler
    {
        /// <summary>
        /// Only the count is kept, so [4, 9, 2] becomes [1, 2, 3].
        /// </summary>
        public List<int> OnReadFromDevice(List<int> Unformatted)
        {
            return Enumerable.Range(1, Unformatted.Count).ToList();
        }

        /// <summary>
        /// With three current items, the callback receives [4].
        /// </summary>
        public void OnAddItem(List<int> Current, int MaxItems, UiCulture Ui, System.Action<List<int>> NewItemsToAdd)
        {
            // Append a new item to the list
            NewItemsToAdd.Invoke(new List<int>() { Current.Count + 1 });
        }

        public List<int> OnRemoveItem(List<int> Unformatted)
        {
            return Enumerable.Range(1, Unformatted.Count).ToList();
        }
    }
}
