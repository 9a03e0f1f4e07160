/*
 * Hands out CultureFactory instances keyed by culture type from one lazily created instance.
 * Factories are cached through weak references, so one stays reusable only while other code still
 * holds it. Dead references are pruned during each lookup. A new factory is given the files of the
 * matching subfolder of the system cultures directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.UiCore.Culture;
using ZenteVel.FileAccess;
using static ZenteVel.FileAccess.FileSystemAccess;
namespace EvlaLinConfigurator.UiCore.ConfigMng
{
    public class CultureMng
    {
        private static CultureMng _singleton = null;
        private readonly DirectoryInfo _globalCultures;

        /// <summary>
        /// The instance is created on the first call, and later calls return that same object.
        /// </summary>
        public static CultureMng Get()
        {
            if (_singleton == null)
            {
                _singleton = new CultureMng(FileAccessor.GetDirectory(ViewType.SystemCultures, string.Empty));
            }
            return _singleton;
        }

        /// <summary>
        /// Weak references do not keep factories alive. A factory that is collected is simply
        /// rebuilt on the next request for its type.
        /// </summary>
        private readonly List<WeakReference> _preLoadedFactories = new List<WeakReference>();

        private CultureMng(DirectoryInfo globalCultures)
        {
            _globalCultures = globalCultures;
        }

        public CultureFactory Factory()
        {
            // The culture type comes from the common application setting "CultureSelection".
            return Factory(Configurator.GetCommonAppSettingKeyValue("CultureSelection"));
        }

        public CultureFactory Factory(string cultureType)
        {
            CultureFactory factory = LoadFromBuffer(cultureType);
            if (factory == null)
            {
                factory = new CultureFactory(cultureType, GetGlobalCultureFiles(cultureType));
                _preLoadedFactories.Add(new WeakReference(factory));
            }
            return factory;
        }

        /// <summary>
        /// Returns the first live cached factory whose CultureType equals the requested type, or
        /// null. Dead entries are collected into a separate list and removed after the loop,
        /// because removing from a List during foreach would throw.
        /// </summary>
        private CultureFactory LoadFromBuffer(string cultureType)
        {
            CultureFactory factory = null;
            if (_preLoadedFactories.Count != 0)
            {
                List<WeakReference> deadRef = new List<WeakReference>();

                foreach (var reference in _preLoadedFactories)
                {
                    if (!reference.IsAlive)
                    {
                        deadRef.Add(reference);
                        continue;
                    }

                    // The reference can die between IsAlive and Target, so the `as` result is
                    // still checked for null.
                    CultureFactory cachedFactory = reference.Target as CultureFactory;
                    if (cachedFactory != null && cachedFactory.CultureType == cultureType)
                    {
                        factory = cachedFactory;
                        break;
                    }
                }

                foreach (var reference in deadRef)
                {
                    _preLoadedFactories.Remove(reference);
                }
            }
            return factory;
        }

        private List<IFileIO> GetGlobalCultureFiles(string cultureType)
        {
            List<IFileIO> files = new List<IFileIO>();
            DirectoryInfo dir = GetGlobalCultureTypeDirectory(cultureType);
            if (dir != null)
            {
                // Every file in that folder is used, whatever its extension. Subfolders are not
                // searched.
                FileInfo[] hostFiles = dir.GetFiles();
                foreach (var hostFile in hostFiles)
                {
                    files.Add(new FileIO(hostFile.FullName));
                }
            }
            return files;
        }

        private DirectoryInfo GetGlobalCultureTypeDirectory(string cultureType)
        {
            DirectoryInfo dir = null;
            if (_globalCultures != null)
            {
                // GetDirectories treats cultureType as a search pattern. Only a single match is
                // used, and zero or several matches give null, which leads to an empty file list.
                DirectoryInfo[] dirs = _globalCultures.GetDirectories(cultureType);
                if (dirs.Length == 1)
                {
                    dir = dirs[0];
                }
            }
            return dir;
        }
    }
}
