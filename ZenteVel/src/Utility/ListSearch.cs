using System;
using System.Collections.Generic;

namespace ZenteVel.Utility
{
    /// <summary>
    /// Used to determine if a list of items or an item is contained in a list.
    /// </summary>
    public static class ListSearch
    {
        /// <summary>
        /// Returns if any items in the Items To Search list is contained in the list to search.
        /// </summary>
        /// <typeparam name="T">The list type to search.</typeparam>
        /// <param name="ListToSearch">The list of items to search within.</param>
        /// <param name="ItemsToSearch">The list of items to search for.</param>
        public static bool ContainsAny<T>(this ICollection<T> ListToSearch, ICollection<T> ItemsToSearch)
        {
            // An empty or null collection always returns false, even when both collections are
            // empty.
            if (ItemsToSearch == null || ItemsToSearch.Count == 0) return false;
            if (ListToSearch == null || ListToSearch.Count == 0) return false;

            // Comparisons use EqualityComparer default equality, so a type's Equals override
            // decides matches; the worst case is count times count comparisons.
            foreach (T ToSearchItem in ListToSearch)
            {
                foreach (T SearchItem in ItemsToSearch)
                {
                    if (EqualityComparer<T>.Default.Equals(ToSearchItem, SearchItem))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns if all items in the Items To Search list is contained in the list to search.
        /// </summary>
        /// <typeparam name="T">The list type to search.</typeparam>
        /// <param name="ListToSearch">The list of items to search within.</param>
        /// <param name="ItemsToSearch">The list of items to search for.</param>
        public static bool ContainsAll<T>(ICollection<T> ListToSearch, ICollection<T> ItemsToSearch)
        {
            if (ItemsToSearch == null || ItemsToSearch.Count == 0) return false;
            if (ListToSearch == null || ListToSearch.Count == 0) return false;

            // Duplicates are not counted: {1,1} against a list holding a single 1 still passes.
            foreach (T SearchItem in ItemsToSearch)
            {
                bool IsFound = false;
                foreach (T ToSearchItem in ListToSearch)
                {
                    if (EqualityComparer<T>.Default.Equals(ToSearchItem, SearchItem))
                    {
                        IsFound = true;
                        break;
                    }
                }

                if (!IsFound) return false;
            }

            return true;
        }

        /// <summary>
        /// Returns if both lists have the same count and all items in the Items To Search list are contained in the list to search.
        /// </summary>
        /// <typeparam name="T">The list type to search.</typeparam>
        /// <param name="ListToSearch">The list of items to search within.</param>
        /// <param name="ItemsToSearch">The list of items to search for.</param>
        public static bool IsEqual<T>(ICollection<T> ListToSearch, ICollection<T> ItemsToSearch)
        {
            // Two nulls are equal, and one null against a non-null is not.
            if (ListToSearch == null && ItemsToSearch == null) return true;
            if (ListToSearch != null && ItemsToSearch != null)
            {
                if (ListToSearch.Count != ItemsToSearch.Count) return false;
                // Two empty lists count as equal here even though ContainsAll returns false for
                // empty input.
                if (ListToSearch.Count == 0) return true;
                // Equal counts plus containment does not make this a multiset match; {1,1,2} and
                // {1,2,2} are reported as equal.
                return ContainsAll(ListToSearch, ItemsToSearch);
            }

            return false;
        }

    }
}
