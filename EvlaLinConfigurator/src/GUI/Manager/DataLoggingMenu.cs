using ZenteVel.GUI;
using IxriLix;
using ZenteVel;
using EvlaLinConfigurator.Main;
using SystemDrawing = System.Drawing;
using ZenteVel.Devices;

namespace EvlaLinConfigurator.GUI.Manager
{
    public class DataLoggingMenu : ViewBase
    {

        readonly Command _cViewDataFromDevice;

        public DataLoggingMenu()
        {
            // The command is created enabled and is never disabled here, so it can run with no
            // devices checked.
            _cViewDataFromDevice = new Command(CmdViewDataFromDevice, true);
        }

        /**
         * Command properties
         * 
         */

        public Command CViewDataFromDevice
        {
            get { return _cViewDataFromDevice; }
        }




        private void CmdViewDataFromDevice()
        {
            // GetCheckedDeviceIdents returns null, not an empty list, when nothing is checked, so the
            // loop is skipped in that case; a data logger view opens per checked device.
            var checkedDevices = GuiMng.Get.DeviceViews.GetCheckedDeviceIdents();
            if (checkedDevices == null)
                return;
            foreach (var id in checkedDevices)
            {
                ConfiguratorTasks.CreateAndOpenDataLoggerView(id);
            }

        }
    }
}
