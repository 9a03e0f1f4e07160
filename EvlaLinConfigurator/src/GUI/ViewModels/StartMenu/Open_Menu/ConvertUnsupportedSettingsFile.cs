/*
 * Shows a modal dialog, owned by the main window, in which the user picks a configuration to
 * convert an unsupported settings file into, and returns the chosen configuration key. Open builds
 * the window, limits the picker to the given devices and memory-map version cutoff, and blocks in
 * ShowDialog until the window closes. Convert keeps the key the picker last reported; cancel
 * clears it, so Open returns null.
 */
using System.Collections.Generic;
using ZenteVel.GUI;
using EvlaLinConfigurator.GUI.ViewModels.Common;
using ZenteVel.Devices;
using System.Windows;
using ZenteVel.Versioning;
using EvlaLinConfigurator.GUI.Manager;

namespace EvlaLinConfigurator.GUI.ViewModels.StartMenu.Open_Menu
{
    public class ConvertUnsupportedSettingsFile : ViewBase
    {
        private Window _Window;
        private Command _CCancel;
        private Command _CSetConvert;
        private string _ConfigurationXmlKey;
        private NewConfigPicker _ConfigPicker;

        public ConvertUnsupportedSettingsFile()
        {
            _CCancel = new Command(CmdCancel, true);
            // Convert starts disabled and is enabled by the first choice the picker reports.
            _CSetConvert = new Command(CmdSetConvert, false);
        }

        public NewConfigPicker ConfigPicker
        {
            get { return _ConfigPicker; }
        }

        public Command CCancel
        {
            get { return _CCancel; }
        }

        public Command CSetConvert
        {
            get { return _CSetConvert; }
        }

        public string Open(List<string> Devices, string MemoryMap, FwVersion MemoryMapVersion)
        {
            _Window = new Window();
            _Window.Style = (Style)Application.Current.TryFindResource("ErrReportWinStyle");
            _Window.DataContext = this;
            _Window.Content = this;
            _Window.Owner = GuiMng.GetMainWindow();
            _Window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            DeviceCollectionFilter Filter = new DeviceCollectionFilter(Devices);
            Filter.SetMemoryMapVersionCutoff(MemoryMap, MemoryMapVersion);

            // The picker is created before ShowDialog because the ConfigPicker property only
            // returns this field.
            _ConfigPicker = new NewConfigPicker(ConvertConfigCallback, Filter);

            _Window.ShowDialog();

            // Closing the window without either command returns the last reported key, or null if
            // none was reported.
            return _ConfigurationXmlKey;
        }

        private void ConvertConfigCallback(string ConfigKey, bool Immediate)
        {
            _ConfigurationXmlKey = ConfigKey;
            _CSetConvert.CanExecute = true;

            if (Immediate)
            {
                CmdSetConvert();
            }
        }

        private void CmdSetConvert()
        {
            _Window.Close();
            _Window = null;
        }

        private void CmdCancel()
        {
            _ConfigurationXmlKey = null;

            _Window.Close();
            _Window = null;
        }
    }
}
