/*
 * Combines several culture sources into one and answers each lookup from the highest-ranked source
 * that has an answer. The constructor orders the given list once by each source's reported rank,
 * highest first. Every lookup then walks that order and stops at the first non-null result, so a
 * lower-ranked source only fills gaps left by higher ones. When no source answers, the lookup
 * returns null.
 */
using ZenteVel.Package.Culture;
using System;
using System.Collections.Generic;

namespace ZenteVel.Culture
{
    public class PriorityCultureSrc : ICultureSource
    {
        // Variables
        private List<ICultureSource> _sources;

        // Constructor
        public PriorityCultureSrc(List<ICultureSource> sources)
        {
            // Rejects a null or empty list, which guarantees that _sources[0] in GetCultureInfo
            // exists.
            if (sources == null)
            {
                throw new ArgumentNullException(nameof(sources));
            }

            if (sources.Count == 0)
            {
                throw new ArgumentException("Must be at least one ICultureSource", nameof(sources));
            }

            // The caller's list is kept, not copied, and is sorted in place below, so the caller
            // sees its own list reordered.
            _sources = sources;

            // sort highest ranked to the top
            _sources.Sort(Comparer<ICultureSource>.Create((s1, s2) => s1.GetCultureInfo().Rank.CompareTo(s2.GetCultureInfo().Rank)));
            _sources.Reverse();
        }

        public string GetMemMapUserName()
        {
            string result = null;
            foreach (var source in _sources)
            {
                result = source.GetMemMapUserName();
                if (result != null)
                    break;
            }
            return result;
        }

        public string GetUserName(string key)
        {
            string result = null;
            foreach (var source in _sources)
            {
                result = source.GetUserName(key);
                if (result != null)
                    break;
            }
            return result;
        }

        public string[] GetUserNames(string[] keys)
        {
            // Each key is resolved on its own, so one array can mix answers from different
            // sources. A key that no source knows stays null at its index.
            string[] results = new string[keys.Length];

            for (int i = 0; i < keys.Length; i++)
            {
                foreach (var source in _sources)
                {
                    results[i] = source.GetUserName(keys[i]);
                    if (results[i] != null)
                        break;
                }
            }

            return results;
        }

        public string GetLongName(string key)
        {
            string result = null;
            foreach (var source in _sources)
            {
                result = source.GetLongName(key);
                if (result != null)
                    break;
            }
            return result;
        }

        public string GetToolTipHelp(string key)
        {
            string result = null;
            foreach (var source in _sources)
            {
                result = source.GetToolTipHelp(key);
                if (result != null)
                    break;
            }
            return result;
        }

        public CultureXmlInfo GetCultureInfo()
        {
            // Reports the culture of the highest-ranked source, which is the one every lookup
            // tries first.
            return _sources[0].GetCultureInfo();
        }
    }
}
