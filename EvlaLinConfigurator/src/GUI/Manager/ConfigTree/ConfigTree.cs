/*
 * Models one node of a configuration tree and sends a node's command up to the root, so one
 * listener can open the chosen configuration. Each node holds its own keys and culture type. When
 * its command runs, the request climbs through the Parent links until it reaches a node with no
 * parent. That root alone raises OpenConfig with the starting node's values.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

using ZenteVel.GUI;


namespace EvlaLinConfigurator.GUI.Manager.ConfigTree
{
    public class ConfigTree
    {
        /// <summary>
        /// Carries the three values of the node whose command started the request, not those of the
        /// root that raises it.
        /// </summary>
        public class OpenConfigEventArgs : System.EventArgs
        {
            private string _MemMapKey;
            private string _ConfigKey;
            private string _CultureType;

            public string MemMapKey { get => _MemMapKey; set => _MemMapKey = value; }
            public string ConfigKey { get => _ConfigKey; set => _ConfigKey = value; }
            public string CultureType { get => _CultureType; set => _CultureType = value; }
        }
        public delegate void OpenConfigHandler(string sender, OpenConfigEventArgs e);

        public event OpenConfigHandler OpenConfig;
        /// <summary>
        /// Runs only on a node without a parent; if nothing is subscribed, the request is dropped
        /// without notice.
        /// </summary>
        void OnOpenConfigUpdate(string MemMapKey, string ConfigKey, string CultureType)
        {
            OpenConfigEventArgs NewArgs = new OpenConfigEventArgs();
            NewArgs.MemMapKey = MemMapKey;
            NewArgs.ConfigKey = ConfigKey;
            NewArgs.CultureType = CultureType;

            if (OpenConfig != null)
            {
                // The sender is the fixed text "ConfigTree" rather than a node, so handlers must
                // read the values from the arguments.
                OpenConfig("ConfigTree", NewArgs);
            }
        }

        private Command _CNewButton;
        public Command CNewButton { get => _CNewButton; }

        private ObservableCollection<ConfigTree> _Children = new ObservableCollection<ConfigTree>();
        public ObservableCollection<ConfigTree> Children { get => _Children; set => _Children = value; }


        private ConfigTree _Parent;
        public ConfigTree Parent { get => _Parent; set => _Parent = value; }
        
        private bool _IsExpanded;
        public bool IsExpanded { get => _IsExpanded; set => _IsExpanded = value; }

        private string _UserName;
        public string UserName { get => _UserName; set => _UserName = value; }

        private string _MemMapKey;
        public string MemMapKey { get => _MemMapKey; set => _MemMapKey = value; }

        private string _ConfigKey;
        public string ConfigKey { get => _ConfigKey; set => _ConfigKey = value; }

        private string _CultureType;
        public string CultureType { get => _CultureType; set => _CultureType = value; }

        private bool _IsConfig;
        public bool IsConfig { get => _IsConfig; set => _IsConfig = value; }

        public ConfigTree()
        {
            _CNewButton = new Command(CmdNewButton, true);
        }

        private void CmdNewButton()
        {
            // For a leaf two levels deep, the leaf's keys go to its parent and then to the root,
            // which raises the event with those same keys.
            if (_Parent != null)
            {
                _Parent.PropagateMsg(MemMapKey, ConfigKey, CultureType);
            }
            else
            {
                OnOpenConfigUpdate(MemMapKey, ConfigKey, CultureType);
            }
        }

        private void PropagateMsg(string MemMapKey, string ConfigKey, string CultureType)
        {
            if (_Parent != null)
            {
                _Parent.PropagateMsg(MemMapKey, ConfigKey, CultureType);
            }
            else
            {
                OnOpenConfigUpdate(MemMapKey, ConfigKey, CultureType);
            }
        }
    }
}
