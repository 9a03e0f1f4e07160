/*
 * Serves one selection list whose definition is read as XML from the key source given to Init.
 * That definition supplies its Pair and Heading entries, selection type, empty-selection default,
 * loners and exclusive exceptions. SelectionListGroup.Register adds each SettingList that shares
 * the list's key to Members. The member lists call back here to keep selections consistent:
 * CrossListSel clears an exclusively selected key in the other members, and
 * GetListThatSelectsListItem reports which other member already holds a key. Init must run before
 * any method that reads XML, since every reader goes through _KeySrc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ZenteVel;
using ZenteVel.ConfigSettings;
using ZenteVel.ConfigSettings.Settings.List;
using ZenteVel.Memory;
using EvlaLinConfigurator.UiCore.ConfigMng;
using System.Windows.Controls;

namespace EvlaLinConfigurator.UiCore {
    public class SelectionList : ISelectionList {
        /// <summary>
        /// Key of the selection list in the key source; every XML lookup uses it except
        /// ConstructListItems, which takes the key from the SettingList passed in.
        /// </summary>
        private string _Key;
        /// <summary>
        /// Setting lists sharing this selection list, added without duplicates by
        /// SelectionListGroup.Register; CrossListSel and GetListThatSelectsListItem scan them in
        /// this order.
        /// </summary>
        private List<SettingList> _Members = new List<SettingList>();
        private ISettingKeySource _KeySrc;
        /// <summary>
        /// Filled from the ExclusiveExceptions attribute on the first IsExcepted call and then
        /// kept; changing Key afterwards does not refresh it.
        /// </summary>
        private List<string> _ExclusiveExceptions;
        /// <summary>
        /// Filled by the first GetLoners call and then kept; changing Key afterwards does not
        /// refresh it.
        /// </summary>
        private List<string> _ListLoners;

        public string Key {
            get { return _Key; }
            set { _Key = value; }
        }

        internal List<SettingList> Members {
            get { return _Members; }
            set { _Members = value; }
        }

        public void Init(ISettingKeySource KeySrc) {
            // Must be called before any member that reads XML, since those dereference _KeySrc
            // without a check.
            _KeySrc = KeySrc;
        }

        /// <summary>
        /// When an item is selected exclusively, deselects it in the other list(s) that are associated with the selection list.
        /// Always returns true.
        /// </summary>
        internal bool CrossListSel(string ListItemKey, SettingList Parent, bool IsSelected, bool IsExclusive) {
            // Deselecting needs no cross-list work; only selecting an exclusive item touches the
            // other lists.
            if (IsSelected == false) {
                return true;
            }

            // Example: with members A, B, C and exceptions "C", selecting exclusive key "k" in A
            // calls MakeSelection("k", false) on B only; if Parent is C, nothing changes.
            if (IsExclusive && IsExcepted(Parent) == false) {
                foreach (SettingList lst in Members) {
                    if (ReferenceEquals(Parent, lst) == false && IsExcepted(lst) == false) { // Avoid infinite recursion and don't deselect any list items that are excepted from the exclusive selection.
                        // making the selection will cause other lists in the selection list to be reselected; cascading other lists created by CrossListSel.
                        lst.MakeSelection(ListItemKey, false);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the Key of the first other, non-excepted member whose current selection contains
        /// ListItemKey, or null when none does or when Parent itself is excepted.
        /// </summary>
        public string GetListThatSelectsListItem(string ListItemKey, SettingList Parent) {
            if (Parent == null) throw new ArgumentNullException("Parent");
            string key = null;
            if (IsExcepted(Parent) == false) {
                foreach (SettingList lst in Members) {
                    if (ReferenceEquals(Parent, lst) == false && IsExcepted(lst) == false && lst.SelectedItems.Contains(ListItemKey)) {
                        key = lst.Key;
                        break;
                    }
                }
            }

            return key;
        }

        /// <summary>
        /// Gets all the possible selection list items.
        /// </summary>
        public IEnumerable<ListPair> GetAllItems() {
            // Iterator method: the XML is read when enumeration starts, not at the call, and a
            // missing list or one without pairs yields nothing.
            List<XElement> items = GetAllPairs(_Key);
            if (items == null) yield break;
            foreach (XElement Pair in items) {
                yield return CreateListItemHelper(Pair);
            }
        }

        public IEnumerable<ListPair> GetItems(List<string> Keys) {
            // Because this is an iterator, the null check runs when enumeration begins, not when
            // GetItems is called.
            if (Keys == null) throw new ArgumentNullException("Keys");
            List<XElement> items = GetAllPairs(_Key);
            if (items == null) yield break;
            // Output follows the XML order of the pairs, not the order of Keys, and a key repeated
            // in Keys still yields its pair once.
            foreach (XElement Pair in items) {
                string key = ConfigSource.GetAttribute(Pair, "Key");
                if (Keys.Any(sKey => sKey == key)) {
                    yield return CreateListItemHelper(Pair);
                }
            }
        }

        /// <summary>
        /// Creates a list pair descriptor from the XML element describing the pair.
        /// </summary>
        private static ListPair CreateListItemHelper(XElement Pair) {
            string key = ConfigSource.GetAttribute(Pair, "Key");

            string value = ConfigSource.GetAttribute(Pair, "Value");
            // A missing Value attribute gives a null byte array; otherwise the string is turned
            // into bytes through BitStream.PeekAll.
            byte[] bvalue = value == null ? null : new BitStream(value).PeekAll();

            string exclusive = ConfigSource.GetAttribute(Pair, "Exclusive");
            // Exclusive and LoneSelection count as set only for "true" in any letter case; missing
            // or other values give false.
            bool bexcl = exclusive != null && exclusive.Equals("true", StringComparison.OrdinalIgnoreCase);

            string loneSelect = ConfigSource.GetAttribute(Pair, "LoneSelection");
            bool bsolo = loneSelect != null && loneSelect.Equals("true", StringComparison.OrdinalIgnoreCase);

            return new ListPair(key, bvalue, bexcl, bsolo);
        }


        /// <summary>
        /// Gets the total number of pairs in the selection list.
        /// </summary>
        public int GetNumOfSettingListItems() {
            int retVal = 0;
            List<XElement> items = GetAllPairs(_Key);
            // Stays 0 when the key has no XML or no Pair elements, because GetAllPairs returns
            // null rather than an empty list in both cases.
            if (items != null && items.Count > 0) retVal = items.Count;
            return retVal;
        }

        public bool IsExclusive(string PairKey) {
            XElement pair = GetPairXml(_Key, PairKey);
            if (pair == null) return false;
            string attr = ConfigSource.GetAttribute(pair, "Exclusive");
            // Compared case-sensitively, so only "True" counts; an unknown PairKey or a missing
            // attribute also gives false.
            if (attr == "True") return true;
            return false;
        }

        public SelectionMode GetSelListType() {
            XElement SelListElem = _KeySrc.GetKeyXml(_Key);
            if (SelListElem == null)
                return SelectionMode.Single;
            string type = ConfigSource.GetAttribute(SelListElem.Element("SelectionList"), "Type");

            if (type == null) return SelectionMode.Single;
            // Only an exact "Multiple" gives multiple selection; missing key XML, a missing
            // attribute or any other value falls back to Single.
            if (type == "Multiple") return SelectionMode.Multiple;
            return SelectionMode.Single;
        }

        internal List<SettingListItemBase> ConstructListItems(SettingList SetLst) {
            List<SettingListItemBase> items = new List<SettingListItemBase>();
            // Uses the key held by the passed list's SelLst, not _Key, and returns null rather
            // than an empty list when that key has no XML or nothing under Pairs.
            List<XElement> list = GetAllListItems(SetLst.SelLst.Key);
            if (list == null) return null;
            foreach (XElement itmElm in list) {
                // Every element under Pairs at any depth is visited: Pair becomes an item with key
                // and alias, Heading becomes a heading with only a key, and other names are
                // skipped, so headings stay interleaved with pairs in document order.
                switch (itmElm.Name.LocalName) {
                    case "Pair":
                        SettingListItem pair = new SettingListItem();
                        pair.Key = GetPairKey(itmElm);
                        pair.Alias = GetPairAlias(itmElm);
                        pair.Init(SetLst.Host, SetLst, null);
                        items.Add(pair);
                        break;
                    case "Heading":
                        SettingListItemHeading head = new SettingListItemHeading();
                        head.Key = GetPairKey(itmElm);
                        head.Init(SetLst.Host, SetLst, null);
                        items.Add(head);
                        break;
                }
            }
            return items;
        }

        public List<string> GetEmptySelection() {
            List<string> list = new List<string>();
            string emptySel = GetEmptySelString(Key);
            if (emptySel == null) return list;
            // Split on commas without trimming: "A,B" gives "A" and "B", while "A, B" gives "A"
            // and " B". It is read fresh on every call, and a missing or empty attribute gives an
            // empty list.
            list.AddRange(emptySel.Split(','));
            return list;
        }

        public List<string> GetLoners() {
            // Computed once; later calls return the same list instance, so a caller that changes
            // it changes the cache.
            if (_ListLoners == null) {
                _ListLoners = GetSelectionListLoners(Key);
            }
            return _ListLoners;
        }

        /// <summary>
        /// Gets the list of the setting list items in a selection list.
        /// </summary>
        /// <param name="Key"></param>
        private List<XElement> GetAllListItems(string Key) {
            XElement SelListElem = _KeySrc.GetKeyXml(Key);
            if (SelListElem == null) return null;
            // Unlike GetAllPairs, this takes every descendant element, so Heading entries are
            // included.
            List<XElement> items =
                (from c in SelListElem.Element("SelectionList").Element("Pairs").Descendants() select c).ToList();
            if (items.Any()) {
                return items;
            }
            else {
                return null;
            }
        }

        /// <summary>
        /// Gets a string of pair keys, separated with commas that are to be selected for the selection list if nothing else is selected in it.
        /// </summary>
        private string GetEmptySelString(string Key) {
            XElement SelListElem = _KeySrc.GetKeyXml(Key);
            if (SelListElem == null) return null;
            XAttribute attr = SelListElem.Element("SelectionList").Attribute("EmptySelection");
            // An empty attribute is treated like a missing one.
            if (attr == null || String.IsNullOrEmpty(attr.Value)) return null;
            return attr.Value;
        }

        /// <summary>
        /// Gets the pair keys for setting pairs considered loners.
        /// </summary>
        private List<string> GetSelectionListLoners(string SelectionListKey) {
            List<XElement> list = GetAllPairs(SelectionListKey);
            if (list == null) return new List<string>();

            List<string> retVal = new List<string>();
            foreach (XElement elm in list) {
                string attr = ConfigSource.GetAttribute(elm, "LoneSelection");
                // Only the exact, case-sensitive "True" marks a loner; keys are returned in XML
                // order, and no pairs gives an empty list.
                if (attr != null && attr.Equals("True", StringComparison.Ordinal)) {
                    retVal.Add(ConfigSource.GetAttribute(elm, "Key"));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Pulls the list of pair keys that constitutes the set of lists to except from exclusive selection.
        /// Each pair key is separated by a comma.
        /// </summary>
        private List<string> GetExclusiveExceptions(string SelectionListKey) {
            XElement SelListElem = _KeySrc.GetKeyXml(SelectionListKey);
            // Returns null when the key has no XML, but an empty list when only the attribute is
            // missing; entries are split on commas without trimming.
            if (SelListElem == null) return null;

            string attr = ConfigSource.GetAttribute(SelListElem.Element("SelectionList"), "ExclusiveExceptions");
            if (attr == null) return new List<string>();
            return new List<string>(attr.Split(','));
        }

        private static string GetPairKey(XElement PairElement) {
            return ConfigSource.GetAttribute(PairElement, "Key");
        }

        private static string GetPairAlias(XElement PairElement) {
            return ConfigSource.GetAttribute(PairElement, "Alias");
        }

        private List<XElement> GetAllPairs(string Key) {
            XElement SelListElem = _KeySrc.GetKeyXml(Key);
            if (SelListElem == null) return null;
            // Only elements named Pair, at any depth under Pairs; Heading entries are left out.
            List<XElement> items = (
                from c in SelListElem.Element("SelectionList").Element("Pairs").Descendants("Pair")
                select c).ToList();
            if (items.Any()) {
                return items;
            }
            else {
                return null;
            }
        }

        private XElement GetPairXml(string Key, string PairKey) {
            XElement keyXml = _KeySrc.GetKeyXml(Key);
            if (keyXml == null) return null;
            // Matches the Key attribute ordinally and returns the first Pair in document order.
            List<XElement> items = (from c in keyXml.Element("SelectionList").Element("Pairs").Descendants("Pair")
                                    where c.Attribute("Key").Value.Equals(PairKey, StringComparison.Ordinal) select c).ToList();
            if (items.Any()) {
                return items.First();
            }
            return null;
        }

        private bool IsExcepted(SettingList Item) {
            if (_ExclusiveExceptions == null) {
                _ExclusiveExceptions = GetExclusiveExceptions(_Key);
            }

            foreach (string key in _ExclusiveExceptions) {
                // Each entry is compared ordinally with the member list's Key, so case and spacing
                // must match exactly.
                if (key.Equals(Item.Key, StringComparison.Ordinal)) return true;
            }

            return false;
        }
    }
}
