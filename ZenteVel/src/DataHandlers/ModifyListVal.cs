/*
 * Parses a comma-separated list of modifier entries and hands them out as ModifyListItem values,
 * each a key plus the modifiers that apply to it. The text is split once in the constructor, but
 * each entry is parsed only when enumeration reaches it. A malformed entry therefore throws during
 * iteration, not at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZenteVel.DataHandlers
{
    public struct ModifyListItem
    {
        private readonly string _SettingItemKey;
        private readonly List<string> _Modifiers;

        public ModifyListItem(string Key, List<string> Modifiers)
        {
            _SettingItemKey = Key;
            _Modifiers = Modifiers;
        }

        public string Key
        {
            get
            {
                return _SettingItemKey;
            }

        }

        /// <summary>
        /// Yields the modifiers one at a time, so callers can read them without getting the list
        /// itself.
        /// </summary>
        public IEnumerable<string> Modifiers()
        {
            foreach (string modifier in _Modifiers)
            {
                yield return modifier;
            }
        }
    }

    public class ModifySetListVal : Val, IEnumerable<ModifyListItem>
    {
        private readonly List<string> _ModifierList;

        public ModifySetListVal(string ModifyList)
        {
            // Null or empty input gives an empty list, so enumeration yields nothing.
            if (!String.IsNullOrEmpty(ModifyList))
            {
                // An entry cannot contain a comma, because every comma starts a new entry.
                _ModifierList = ModifyList.Split(',').ToList<string>();
            }
            else
            {
                _ModifierList = new List<string>();
            }
        }

        public override ValType ValueType
        {
            get
            {
                return ValType.ModifyList;
            }
        }

        public override object ValueObj
        {
            get
            {
                return this;
            }
        }

        public override string ToString()
        {
            return "ModifySetListVal " + _ModifierList.ToString();
        }

        public IEnumerator<ModifyListItem> GetEnumerator()
        {
            foreach (string item in _ModifierList)
            {
                yield return Create(item);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        private ModifyListItem Create(string modifier)
        {
            int endParenIndex = modifier.IndexOf(')');
            // The first two characters are skipped. For example, "M(a;b)Key" has ')' at index 5,
            // so Substring(2, 3) is "a;b", which gives the modifiers a and b and the key "Key". An
            // entry with no ')', or whose first ')' comes before index 2, gives a negative length,
            // and Substring throws ArgumentOutOfRangeException.
            List<string> modCollection = (modifier.Substring(2, endParenIndex - 2)).Split(';').ToList<string>();
            string key = modifier.Substring(endParenIndex + 1);
            return new ModifyListItem(key, modCollection);
        }
    }
}
