using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using ZenteVel.GUI;
using ZenteVel.GUI.Common;

namespace ZenteVel.ConfigSettings.Settings.Repeat
{
    /// <summary>
    /// Handle a positional subtype
    /// </summary>
    public class PositionalSubType : IRepeatTypeHandler
    {
        /// <summary>
        /// Remember the callback to use when an enter key is typed.
        /// </summary>
        System.Action<List<int>> _OnAddItemCallback;

        /// <summary>
        /// Call back for when an enter key is typed.
        /// </summary>
        void OnAddItemCallback(List<string> SelectedItems)
        {
            // The items are the numbers the constructor turned into invariant-culture strings, so
            // parsing them back uses the same culture.
            _OnAddItemCallback.Invoke(SelectedItems.ConvertAll(x => Convert.ToInt32(x, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Positions are kept exactly as read.
        /// </summary>
        public List<int> OnReadFromDevice(List<int> Unformatted)
        {
            return Unformatted;
        }

        /// <summary>
        /// Called when add button is pressed
        /// </summary>
        /// <param name="Current">Current (positions) selected</param>
        /// <param name="MaxItems">Total number of items to be added</param>
        /// <param name="Ui">UI translation</param>
        /// <param name="NewItemsToAdd">Method to invoke when add button is pressed</param>
        public void OnAddItem(List<int> Current, int MaxItems, UiCulture Ui, System.Action<List<int>> NewItemsToAdd)
        {
            // Record the callback in case enter key is typed
            _OnAddItemCallback = NewItemsToAdd;

            // Create a list of numbers not already selected
            ItemsPickerPopupView PopUp = new ItemsPickerPopupView(
                Enumerable.Range(1, MaxItems).Except(Current).ToList().ConvertAll(x => x.ToString(CultureInfo.InvariantCulture)),
                Ui, OnAddItemCallback, false);
            PopUp.Open();
        }

        /// <summary>
        /// Positions are not renumbered after a removal, so gaps can remain.
        /// </summary>
        public List<int> OnRemoveItem(List<int> Unformatted)
        {
            return Unformatted;
        }
    }
}
