using System;
using System.Collections.ObjectModel;
using ZenteVel.Devices;
using ZenteVel.GUI;
using ZenteVel.Package.Manifest;
using EvlaLinConfigurator.GUI.Manager.ConfigTree;
using EvlaLinConfigurator.UiCore.ConfigMng;

namespace EvlaLinConfigurator.GUI.ViewModels.Common
{
    /// <summary>
    /// Lists the configurations of the loaded packages that the filter lets through (one of their
    /// devices and their memory map), for the user to pick one. Selecting a configuration reports
    /// it with Immediate false; its "new" button reports it with Immediate true.
    /// </summary>
    public class NewConfigPicker : ViewBase
    {
        private readonly Action<string, bool> _Callback;
        private readonly ConfigTree _Root = new ConfigTree();
        private ConfigTree _SelectedConfig;

        public NewConfigPicker(Action<string, bool> Callback, DeviceCollectionFilter Filter)
        {
            _Callback = Callback;
            _Root.OpenConfig += (Sender, Args) => _Callback(Args.ConfigKey, true);

            foreach (ConfigManifestDef Config in ConfigManifestMng.Get().Configs)
            {
                if (!Filter.DoesMeetAnyDevice(Config.Devices) ||
                    !Filter.DoesMeetMemoryMap(Config.MemoryMapKey, Config.MemoryMapVersions))
                {
                    continue;
                }
                string Name = CultureMng.Get().Factory().GetCulture(Config.MemoryMapKey).GetUserName(Config.ConfigNameCultureKey);
                _Root.Children.Add(new ConfigTree
                {
                    Parent = _Root,
                    IsConfig = true,
                    ConfigKey = Config.Key,
                    MemMapKey = Config.MemoryMapKey,
                    UserName = string.IsNullOrEmpty(Name) ? Config.Key : Name
                });
            }
        }

        /// <summary>
        /// The configurations offered.
        /// </summary>
        public ObservableCollection<ConfigTree> Configs
        {
            get { return _Root.Children; }
        }

        public ConfigTree SelectedConfig
        {
            get { return _SelectedConfig; }
            set
            {
                _SelectedConfig = value;
                NotifyPropertyChanged("SelectedConfig");
                if (value != null)
                {
                    _Callback(value.ConfigKey, false);
                }
            }
        }
    }
}
