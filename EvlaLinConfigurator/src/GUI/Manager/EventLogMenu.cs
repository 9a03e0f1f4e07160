/*
 * Turns a change of the checked state into an event log read. The checked devices are filtered
 * down to those whose config gives an event log definition. Only those devices are passed to the
 * read task, and a message box is shown when none qualify.
 */
using System.Collections.Generic;
using System.Windows;

using ZenteVel.Devices;
using ZenteVel.GUI;
using EvlaLinConfigurator.Main;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.Main.EventLog;
using EvlaLinConfigurator.UiCore;

namespace EvlaLinConfigurator.GUI.Manager
{
    internal class EventLogMenu : ViewBase
    {
        /// <summary>
        /// Send a request to the driver to read the event log from the selected devices.
        /// </summary>
        public bool ReadEventLogIsChecked
        {
            // The getter returns false whatever was set, so the value only acts as a trigger;
            // every set, true or false, runs the read.
            get { return false; }
            set
            {
                List<DeviceIdent> ReadThese = FilterOutDevicesWithNoEventLog(GuiMng.Get.DeviceViews.GetCheckedDeviceIdents());

                // Null means either nothing was checked or none of the checked devices has an
                // event log, and both cases show the same message.
                if (ReadThese == null)
                {
                    MessageBox.Show("None of the selected controllers have an event log.");
                    return;
                }
                else
                {
                    ConfiguratorTasks.ReadEventLog(ReadThese);
                }
            }
        }

        /// <summary>
        /// Check which devices have an event log, then return them in a new collection.
        /// </summary>
        /// <param name="DevicesToCheck"></param>
        /// <returns></returns>
        private List<DeviceIdent> FilterOutDevicesWithNoEventLog(List<DeviceIdent> DevicesToCheck)
        {
            if (DevicesToCheck == null || DevicesToCheck.Count == 0) { return null; }
            List<DeviceIdent> TheseDevices = new List<DeviceIdent>();

            foreach (DeviceIdent di in DevicesToCheck)
            {
                DeviceEntity.GetMemMapKey(di.DeviceId);
                EventLogXml EventLogUsed = EventLogXml.Create(ConfigSource.GetConfig(DeviceEntity.GetConfigKey(di.DeviceId)), null);

                if (EventLogUsed != null)
                {
                    TheseDevices.Add(di);
                }
            }

            // Returns null rather than an empty list because the setter tests for null; e.g. three
            // checked devices of which one has an event log give a list of one.
            if (TheseDevices.Count == 0) { return null; }
            return TheseDevices;    
        }
    }
}
