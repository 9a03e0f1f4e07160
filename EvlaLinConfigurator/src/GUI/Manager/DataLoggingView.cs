using System;
using System.Collections.Generic;
using System.Windows.Threading;
using ZenteVel.Devices;
using ZenteVel.GUI;
using EvlaLinConfigurator.Main.Entity;

namespace EvlaLinConfigurator.GUI.Manager
{
    /// <summary>
    /// A tab with the live data of one controller: the text that the device layer renders from
    /// the newest monitoring frame, fetched again every second. One tab per controller.
    /// </summary>
    internal class DataLoggingView : ViewBase, GuiMng.IGuiTab
    {
        private static readonly List<DataLoggingView> _Views = new List<DataLoggingView>();

        private DeviceIdent _DeviceId;
        private DispatcherTimer _Timer;
        private Command _CClose;

        /// <summary>
        /// Adds the tab for the controller, or returns the one already open for it.
        /// </summary>
        public static DataLoggingView Create(DeviceIdent DeviceId)
        {
            foreach (DataLoggingView Existing in _Views)
            {
                if (Existing._DeviceId.IsMatch(DeviceId))
                {
                    return Existing;
                }
            }
            DataLoggingView View = new DataLoggingView(DeviceId);
            _Views.Add(View);
            GuiMng.CreateTabView(View, false);
            return View;
        }

        private DataLoggingView(DeviceIdent DeviceId)
        {
            _DeviceId = DeviceId;
            _CClose = new Command(CmdClose, true);
            _Timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _Timer.Tick += (Sender, Args) => NotifyPropertyChanged("Data");
            _Timer.Start();
        }

        public string DeviceName
        {
            get { return DeviceEntity.GetDeviceTypeUserName(_DeviceId.DeviceId) + " - " + _DeviceId.SerialNumber; }
        }

        /// <summary>
        /// Null until the controller has sent data, or once it is gone.
        /// </summary>
        public string Data
        {
            get { return DeviceEntity.GetData(_DeviceId); }
        }

        public Command CClose
        {
            get { return _CClose; }
        }

        public string GetTabName()
        {
            return "Data - " + _DeviceId.SerialNumber;
        }

        private void CmdClose()
        {
            _Timer.Stop();
            _Views.Remove(this);
            GuiMng.RemoveTabFromList(this);
        }
    }
}
