/*
 * Builds an export of the host's settings and either saves it to a file the user picks or opens it
 * as a temporary HTML preview. The CSV and HTML options swap the file picker for one with the
 * matching extension. The export command builds an exporter, lets the host fill it by visiting it,
 * writes its text into a memory stream and saves that through a FileIO. ShowNotSave turns the
 * export into a preview: HTML is forced, the output goes to preview.html in the temp folder, and
 * the file is then opened with the system's default program.
 */
using EvlaLinConfigurator.GUI.Manager;
using EvlaLinConfigurator.Library.Export;
using EvlaLinConfigurator.Library.IO;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel.GUI;
using System.IO;
using System.Diagnostics;

namespace EvlaLinConfigurator.GUI.ViewModels.SettingsTab
{
    class ExportSettings : ZenteVel.GUI.ViewBase
    {
        private bool _ShowNotSave;
        private EntityView _View;
        private ConfigUiHost _Host;
        private string _Devices;
        private string _ConfigName;
        /// <summary>
        /// CSV is the default format, matching the csv picker made in the constructor.
        /// </summary>
        private bool _OptionCsv = true;
        private bool _OptionHtml;
        private bool _ExportVisibileOnly = true;
        private FileSavePickerView _FilePicker;
        private Command _CSetExport;
        private Command _CCancel;

        public ExportSettings(EntityView View, ConfigUiHost Host, string ConfigName, string Devices)
        {
            _View = View;
            _Host = Host;
            _ConfigName = ConfigName;
            _Devices = Devices;

            _CSetExport = new Command(CmdSetExport, true);
            _CCancel = new Command(CmdCancel, true);

            // The field already holds true, so this setter call changes nothing and raises no
            // notification; the picker is created on the next line.
            OptionCsv = true;
            _FilePicker = FileSavePickerView.Create("csv", 1);
        }

        public bool ShowNotSave
        {
            get { return _ShowNotSave; }
            set
            {
                if (value != _ShowNotSave)
                {
                    _ShowNotSave = value;
                    NotifyPropertyChanged("ShowNotSave");
                }
            }
        }

        /// <summary>
        /// Only switching an option on replaces the picker and notifies the view; switching it off
        /// changes nothing else.
        /// </summary>
        public bool OptionCsv
        {
            get { return _OptionCsv; }
            set
            {
                if (value != _OptionCsv)
                {
                    _OptionCsv = value;

                    if (value)
                    {
                        _FilePicker = FileSavePickerView.Create("csv", 1);
                        NotifyPropertyChanged("SaveToFileContent");
                    }
                }
            }
        }

        public bool OptionHtml
        {
            get { return _OptionHtml; }
            set
            {
                if (value != _OptionHtml)
                {
                    _OptionHtml = value;

                    if (value)
                    {
                        _FilePicker = FileSavePickerView.Create("html", 1);
                        NotifyPropertyChanged("SaveToFileContent");
                    }
                }
            }
        }

        public bool ExportVisibleOnly
        {
            get { return _ExportVisibileOnly; }
            set { _ExportVisibileOnly = value; }
        }

        public FileSavePickerView SaveToFileContent
        {
            get { return _FilePicker; }
        }

        public Command CSetExport
        {
            get { return _CSetExport; }
        }

        public Command CCancel
        {
            get { return _CCancel; }
        }

        private void CmdSetExport()
        {
            CreateAndSave();

            _View.CloseToolWindow();
        }

        private void CmdCancel()
        {
            _View.CloseToolWindow();
        }

        private void CreateAndSave()
        {
            ExportSettingsBase Export;

            // A preview always uses HTML, whatever option is set; the CSV exporter also receives
            // the config name and the device list.
            if (_ShowNotSave || OptionHtml)
            {
                Export = new ExportSettingsToHtml(_ExportVisibileOnly, false, 0);
            }
            else
            {
                Export = new ExportSettingsToCsv(_ExportVisibileOnly, _ConfigName, _Devices, false, 0);
            }

            _Host.Visit(Export);

            // A saved export goes to the file from the save picker, while a preview always goes to
            // the same path in the temp folder.
            FileIO IO = _ShowNotSave == false ? FileSavePickerView.GetFileIO() : new FileIO(Path.Combine(Path.GetTempPath(), "preview.html"));

            using (MemoryStream Ms = new MemoryStream())
            using (StreamWriter Writer = new StreamWriter(Ms))
            {
                Writer.Write(Export.GetOutput);
                // Flushing before rewinding puts the writer's buffered text into the stream;
                // without it Save could read an incomplete stream. The rewind then makes Save read
                // from the start.
                Writer.Flush();

                Ms.Seek(0, SeekOrigin.Begin);
                IO.Save(Ms);
            }

            if (_ShowNotSave)
            {
                // Opens the preview with the program the system associates with .html files.
                Process.Start(IO.FilePath);
            }
        }
    }
}
