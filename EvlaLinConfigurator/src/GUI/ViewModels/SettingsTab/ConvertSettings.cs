/*
 * Lets the user pick a configuration to convert the open settings view into, from a picker limited
 * to configurations with the host's memory map. The picker reports each choice through
 * ConvertConfigCallback, which stores the key and refreshes the create button's state. An
 * immediate choice, or the convert command later, closes the tool window and passes the view and
 * the stored key to the configurator's convert task.
 */
using EvlaLinConfigurator.GUI.Manager;
using ZenteVel.GUI;
using EvlaLinConfigurator.GUI.ViewModels.Common;
using ZenteVel.Devices;

namespace EvlaLinConfigurator.GUI.ViewModels.SettingsTab
{
    public class ConvertSettings : ViewBase
    {
        private EntityView _View;
        private string _ConfigKeyToConvert;
        private Command _CCancel;
        private Command _CSetConvert;

        public ConvertSettings(EntityView View)
        {
            _View = View;

            _CCancel = new Command(CmdCancel, true);
            _CSetConvert = new Command(CmdSetConvert, true);
        }

        /// <summary>
        /// Each read builds a new filter and a new picker from the memory map of the host's current
        /// configuration.
        /// </summary>
        public NewConfigPicker ConfigPicker
        {
            get
            {
                DeviceCollectionFilter Filter = new DeviceCollectionFilter();
                Filter.SetMemoryMap(_View.Host.ConfigInfo.MemoryMap);
                return new NewConfigPicker(ConvertConfigCallback, Filter);
            }
        }

        public Command CCancel
        {
            get { return _CCancel; }
        }

        public Command CSetConvert
        {
            get { return _CSetConvert; }
        }

        public bool CreateButtonIsEnabled
        {
            get { return _ConfigKeyToConvert == null ? false : true; }
        }

        /// <summary>
        /// When Immediate is set, the conversion runs at once instead of waiting for the convert
        /// command.
        /// </summary>
        private void ConvertConfigCallback(string ConfigKey, bool Immediate)
        {
            _ConfigKeyToConvert = ConfigKey;
            NotifyPropertyChanged("CreateButtonIsEnabled");

            if (Immediate)
            {
                CmdSetConvert();
            }
        }

        private void CmdSetConvert()
        {
            _View.CloseToolWindow();
            Main.ConfiguratorTasks.ConvertSettingsView(_View, _ConfigKeyToConvert);
        }

        private void CmdCancel()
        {
            _View.CloseToolWindow();
        }
    }
}
