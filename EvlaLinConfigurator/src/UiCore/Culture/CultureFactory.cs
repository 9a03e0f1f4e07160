using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using EvlaLinConfigurator.UiCore.Variables;

using ZenteVel.Culture;
using ZenteVel.FileAccess;
using ZenteVel.Package.Manifest;

namespace EvlaLinConfigurator.UiCore.Culture
{
    /// <summary>
    /// Class that loads Cultures depending on what is requested.
    /// </summary>
    public class CultureFactory
    {
        /// <summary>
        /// BCP-47 tag such as "en-US". Only that exact value adds the built-in English fallback.
        /// </summary>
        private readonly string _cultureType;
        private readonly ICollection<IFileIO> _globalCultureFiles;
        /// <summary>
        /// Memory-map cultures are cached weakly, so a parsed file is reused only while someone
        /// still holds the returned source.
        /// </summary>
        private readonly List<WeakReference> _preLoadedMemMapCultures = new();
        // if this is false, we havent init the factory yet. useful for lazy loading
        private bool _isInit;
        private readonly List<ICultureSource> _globalCultures;

        /// <summary> ctor</summary>
        /// <param name="cultureType">culture type</param>
        /// <param name="globalCultures">global cultures</param>
        public CultureFactory(string cultureType, ICollection<IFileIO> globalCultures)
        {
            // The culture type is required because it is part of every memory-map lookup.
            if (cultureType == null)
            {
                throw new ArgumentNullException(nameof(cultureType));
            }
            else
            {
                _cultureType = cultureType;
            }

            _globalCultureFiles = globalCultures;
            _isInit = false;
            _globalCultures = new List<ICultureSource>();
        }

        #region Properties

        /// <summary>
        /// Define cultureType in BCP-47 form
        /// </summary>
        public string CultureType
        {
            get { return _cultureType; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Return the UiCulture which contains static and dynamic cultures
        /// overide for memmap getCulture is next.
        /// </summary>
        /// <returns>the ui culture</returns>
        public ICultureSource GetCulture()
        {
            // Without a memory-map key, only global cultures and the built-in defaults take part.
            return Get(null, null);
        }

        /// <summary>
        /// Return the UiCulture which contains static and dynamic cultures
        /// overide for memmap is an extra at the end
        /// </summary>
        /// <param name="memMapKey">memmapkey to overide at the end</param>
        /// <returns>the ui culture</returns>
        public ICultureSource GetCulture(string memMapKey)
        {
            // Passing null is rejected here; use the parameterless overload for no memory-map
            // culture.
            if (memMapKey == null)
            {
                throw new ArgumentNullException(nameof(memMapKey));
            }
            return Get(memMapKey, null);
        }

        /// <summary>
        /// Return the UiCulture which contains static and dynamic cultures
        /// overide for memmap is an extra at the end
        /// </summary>
        /// <param name="memMapKey">memmapkey to overide at the end</param>
        /// <param name="extra">extra cultures to overide after memmap overide</param>
        /// <returns>UiCulture object</returns>
        public ICultureSource GetCulture(string memMapKey,
            ICultureSource extra)
        {
            if (memMapKey == null)
            {
                throw new ArgumentNullException(nameof(memMapKey));
            }
            List<ICultureSource>? listExtra = null;
            if (extra != null)
            {
                // The single extra source is wrapped in a list so it can be appended last.
                listExtra = new List<ICultureSource>(1) { extra };
            }
            return Get(memMapKey, listExtra);
        }

        #endregion

        #region Private Methods

        private PriorityCultureSrc Get(string? memMapKey, List<ICultureSource>? extra)
        {
            // Global culture files are parsed on first use, not at construction.
            Init();

            List<ICultureSource> list = new();
            // The list order decides priority as consumed by PriorityCultureSrc: memory-map
            // culture, then global files, then built-in English, then extra.
            if (memMapKey != null)
            {
                // first find the memmap culture in the buffer we have saved
                ICultureSource? memMapSource = FindMemMapCultureInBuffer(memMapKey);
                // if we cant find the culture in the buffer, load it and add it
                if (memMapSource == null)
                {
                    // load the culture. if it is null, then the memmap doesnt exist i.e. this is a
                    // rel we only have the global cultures for
                    XElement? cultureXml = null;

                    // A null stream means no culture file exists for this key, and only global
                    // cultures are used.
                    using (Stream? cultureIo = ConfigManifestMng.Get().GetCultureIo(memMapKey, _cultureType))
                    {
                        if (cultureIo != null)
                        {

                            cultureXml = XElement.Load(cultureIo);
                        }
                    }

                    if (cultureXml != null)
                    {
                        memMapSource = new CultureSource(cultureXml);
                        // The source is cached weakly, so it can be collected once callers drop
                        // it.
                        _preLoadedMemMapCultures.Add(new WeakReference(memMapSource));
                    }
                }
                // add the memmap culture if we found it
                if (memMapSource != null)
                {
                    list.Add(memMapSource);
                }
            }
            // add the global cultures 
            list.AddRange(_globalCultures);
            // Built-in English defaults are appended only for exactly "en-US", after the file
            // cultures.
            if (CultureType == "en-US")
            {
                list.Add(new ShellCultureSrcEnUs());
            }
            // add the extra source
            if (extra != null)
            {
                list.AddRange(extra);
            }

            return new PriorityCultureSrc(list);
        }

        // loads the global cultures the first time they are needed
        private void Init()
        {
            // Runs once; an exception while loading leaves _isInit false, so the next call retries
            // all files and may add duplicates of the files that already loaded.
            if (!_isInit)
            {
                foreach (IFileIO g in _globalCultureFiles)
                {
                    // Each global file stream is opened and parsed in full before the next file.
                    ICultureSource cultureSource = new CultureSource(XElement.Load(g.OpenSync()));
                    _globalCultures.Add(cultureSource);
                }
                _isInit = true;
            }
        }

        /// <summary>
        /// Returns the first live cached source whose MemMapKey matches, and removes dead entries
        /// it passed along the way.
        /// </summary>
        private ICultureSource? FindMemMapCultureInBuffer(string memMapKey)
        {
            ICultureSource? ret = null;
            if (_preLoadedMemMapCultures.Count != 0)
            {
                List<WeakReference> deadRefs = new();
                foreach (WeakReference weakRef in _preLoadedMemMapCultures)
                {
                    // if thiss object got collected and went away, then save on unreffing it
                    if (!weakRef.IsAlive)
                    {
                        deadRefs.Add(weakRef);
                        continue;
                    }
                    // sees if this is the type of culture we are looking for via the specified memmapkey
                    var cultureSource = weakRef.Target as ICultureSource;
                    // The match relies on the MemMapKey attribute in the cached XML.
                    if ((cultureSource != null) && (cultureSource.GetCultureInfo().MemMapKey == memMapKey))
                    {
                        ret = cultureSource;
                        break;
                    }
                }
                // take out all the dead weak refs
                foreach (WeakReference deadRef in deadRefs)
                {
                    // Dead references are removed after the loop because a list cannot change
                    // while it is enumerated.
                    _ = _preLoadedMemMapCultures.Remove(deadRef);
                }
            }
            return ret;
        }

        #endregion
    }
}
