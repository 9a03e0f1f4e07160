/*
 * List of keyed items with selection tracking for a view. Each item gets SelectionChanged as its
 * change callback, which keeps _selectedKeys in the order keys were selected and passes that list
 * to an optional callback. In single selection mode, selecting a key first unselects the others
 * quietly and then records the new key.
 */
using System;
using System.Collections.Generic;

namespace ZenteVel.GUI.Common
{
    public class ListBoxCustom<T> where T : class
    {
        private readonly List<CustomListItem<T>> _items = new List<CustomListItem<T>>();

        /// <summary>
        /// Selection order, not item order; SelectedKeys exposes this same instance.
        /// </summary>
        private readonly List<T> _selectedKeys = new List<T>();

        private readonly Action<List<T>> _selectionChangedCallback;

        private readonly ListBoxCustomMode _mode;

        #region Public Constructors



        public ListBoxCustom(ICollection<KeyValuePair<T, string>> pairs, Action<List<T>> selectionChangedCallback, ListBoxCustomMode mode)
        {
            _selectionChangedCallback = selectionChangedCallback;
            _mode = mode; 
            foreach (KeyValuePair<T, string> pr in pairs)
            {
                _items.Add(new CustomListItem<T>(pr.Key, pr.Value, SelectionChanged));
            }
        }

        public ListBoxCustom(ICollection<KeyValuePair<T, string>> pairs, Action<List<T>> selectionChangedCallback)
        {
            _selectionChangedCallback = selectionChangedCallback;
            // The pair and value constructors without a mode use multiple selection.
            _mode = ListBoxCustomMode.MultipleSelection;
            foreach (KeyValuePair<T, string> pr in pairs)
            {
                _items.Add(new CustomListItem<T>(pr.Key, pr.Value, SelectionChanged));
            }
        }

        public ListBoxCustom(ICollection<T> values, Action<List<T>> selectionChangedCallback)
        {
            _selectionChangedCallback = selectionChangedCallback;
            _mode = ListBoxCustomMode.MultipleSelection;
            foreach (T val in values)
            {
                // Display text for plain values is their ToString result.
                _items.Add(new CustomListItem<T>(val, val.ToString(), SelectionChanged));
            }
        }
        #endregion


        #region Public properties.

        public List<CustomListItem<T>> Items
        {
            get
            {
                return _items;
            }
        }

        public List<T> SelectedKeys
        {
            get
            {
                return _selectedKeys;
            }
        }
        #endregion

        #region Public API

        /// <summary>
        /// Writes IsSelected only on items whose state differs; keys not found in the list are
        /// skipped.
        /// </summary>
        public void MakeSelections(List<T> keys, bool isSelected, bool doClear)
        {

            if (doClear)
            {
                Clear();
            }
            foreach (T key in keys)
            {
                CustomListItem<T> current = FindItem(key);
                if (current != null)
                {
                    if (current.IsSelected != isSelected)
                    {
                        current.IsSelected = isSelected;
                    }
                }
            }
        }

        public void Clear()
        {
            foreach (CustomListItem<T> item in _items)
            {
                if (item.IsSelected)
                {
                    item.IsSelected = false;
                }
            }
        }
        #endregion

        #region private Helpers
        /// <summary>
        /// Compares with ==, which for a class-constrained T is reference equality, so a key must
        /// be the same instance that was given at construction.
        /// </summary>
        private CustomListItem<T> FindItem(T key)
        {
            foreach (CustomListItem<T> item in _items)
            {
                if (item.Key == key)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Example in single mode: with A selected, selecting B quietly unselects A, empties the
        /// list and then adds B, so the callback sees [B].
        /// </summary>
        private void SelectionChanged(T key, bool isSelected)
        {

            if (isSelected)
            {
                if (_mode == ListBoxCustomMode.SingleSelection)
                {
                    QuietClear(_selectedKeys);
                    _selectedKeys.Clear();
                }
                _selectedKeys.Add(key);
            }
            else
            {
                _selectedKeys.Remove(key);
            }
            if (_selectionChangedCallback != null)
            {
                _selectionChangedCallback(_selectedKeys);
            }
        }

        /// <summary>
        /// Unselects through QuietUnselect rather than the IsSelected setter, and the caller
        /// empties _selectedKeys itself afterwards.
        /// </summary>
        private void QuietClear(List<T> keys)
        {
            foreach (T key in keys)
            {
                CustomListItem<T> item = FindItem(key);
                item.QuietUnselect();
            }
        }
        #endregion
    }
}
