/*
 * Wraps a key and its display text as a bindable list entry that reports selection changes in two
 * ways: through the callback given at construction and through property-change notification.
 * Setting IsSelected to a new value fires both. QuietUnselect clears the flag and notifies
 * bindings without calling the callback.
 */
using System;

namespace ZenteVel.GUI.Common
{
    public class CustomListItem<T> : ViewBase
    {
        private readonly T _key;
        private readonly string _displayStr;
        private bool _isSelected;
        private readonly Action<T, bool> _changeCallback;

        public CustomListItem(T key, string displayStr, Action<T, bool> changeCallback)
        {
            // The callback is required because IsSelected invokes it on every real change.
            if (changeCallback == null)
            {
                throw new ArgumentNullException("changeCallback");
            }

            _key = key;
            _displayStr = displayStr;
            _changeCallback = changeCallback;
        }

        public T Key
        {
            get { return _key; }
        }

        public string DisplayStr
        {
            get { return _displayStr; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    _changeCallback.Invoke(_key, value);
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public void QuietUnselect()
        {
            if (_isSelected)
            {
                _isSelected = false;
                NotifyPropertyChanged("IsSelected");
            }
        }
    }
}
