/*
 * Keeps one shared popup that lists every visible task group started anywhere in the program. Init
 * subscribes to the static TaskGroup.Started event. The first visible group creates the popup and
 * adds it through the GUI manager, and each group gets a TaskNotification entry wired to this
 * list's callbacks. Once every listed group has finished, the close button is enabled, and a lone
 * group that auto-closes without error closes the popup by itself. Closing removes the popup and
 * clears the shared instance, so the next started group builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZenteVel.GUI;
using ZenteVel.Tasks;
using ZenteVel.Culture;

namespace EvlaLinConfigurator.GUI.ViewModels.TaskNotification
{
    public class TasksNotification : ViewBase
    {
        /// <summary>
        /// Null while no popup is shown; it is set by the first visible group and cleared on close.
        /// </summary>
        private static TasksNotification _TaskGui;
        private Command _CClose;
        private object _PopupHmi;
        private ObservableCollection<TaskNotification> _TaskGroups = new ObservableCollection<TaskNotification>();

        public static void Init()
        {
            TaskGroup.Started += OnTaskGroupStarted;
        }

        private static void OnTaskGroupStarted(object sender, EventArgs e)
        {
            // Hidden groups never appear, so they neither open a popup nor join the list.
            if (((TaskGroup)sender).Hidden)
            {
                return;
            }

            if (_TaskGui == null)
            {
                _TaskGui = new TasksNotification();
                GUI.Manager.GuiMng.Get.AddPopup(_TaskGui);
            }

            _TaskGui.AddTaskGroup((TaskGroup)sender);
        }

        private TasksNotification()
        {
            // Close stays disabled until every listed group has finished.
            _CClose = new Command(CmdClose, false);
        }

        public ObservableCollection<TaskNotification> TaskNotList
        {
            get { return _TaskGroups; }
        }

        /// <summary>
        /// An empty list counts as not finished, so close is not enabled before any group is added.
        /// </summary>
        public bool AllTaskGrpsFinished
        {
            get
            {
                if (_TaskGroups.Count == 0)
                {
                    return false;
                }

                foreach (TaskNotification Item in _TaskGroups)
                {
                    if (Item.TaskGrp.IsFinished == false)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public Command CClose
        {
            get { return _CClose; }
        }

        public object PopupHmi
        {
            get { return _PopupHmi; }
        }

        private void AddTaskGroup(TaskGroup TaskGrp)
        {
            if (!TaskGrp.Hidden)
            {
                _TaskGroups.Add(new TaskNotification(TaskGrp, GetDeviceName(TaskGrp), FinishedCallback, TaskCloseCallback, HmiPopupCallback));
            }
        }

        private void FinishedCallback(TaskNotification TaskView)
        {
            NotifyPropertyChanged("AllTaskGrpsFinished");

            if (AllTaskGrpsFinished)
            {
                // Auto-close applies only when the popup holds a single group that finished
                // without error and allows it; with several groups the user closes the popup.
                if (_TaskGroups.Count == 1 && TaskView.TaskGrp.AutoClose == true && TaskView.IsError == false)
                {
                    CmdClose();
                }

                _CClose.CanExecute = true;
            }
        }

        private void TaskCloseCallback(TaskNotification TaskView)
        {
            // Removing the last entry closes the whole popup.
            _TaskGroups.Remove(TaskView);

            if (_TaskGroups.Count == 0)
            {
                CmdClose();
            }
        }

        /// <summary>
        /// An Add shows the given popup interface, and any other mode clears it.
        /// </summary>
        private void HmiPopupCallback(object Interface, TaskHmiMode Mode)
        {
            if (Mode == TaskHmiMode.Add)
            {
                _PopupHmi = Interface;
            }
            else
            {
                _PopupHmi = null;
            }

            NotifyPropertyChanged("PopupHmi");
        }

        private void CmdClose()
        {
            GUI.Manager.GuiMng.Get.RemovePopup();
            _TaskGui = null;
        }

        /// <summary>
        /// Uses the first required device's manifest to find the culture for its memory map and
        /// asks it for a display name. Without a culture the raw key is returned, and with no
        /// required devices the result is null.
        /// </summary>
        static private string GetDeviceName(TaskGroup TskGrp)
        {
            if (TskGrp.RequiredList.Count == 0)
            {
                return null;
            }

            string Key = TskGrp.RequiredList[0].Key;
            ZenteVel.Package.Manifest.DeviceManifestDef Device = ZenteVel.Package.Manifest.ConfigManifestMng.Get().GetDevice(Key);
            ICultureSource Culture = global::EvlaLinConfigurator.UiCore.ConfigMng.CultureMng.Get().Factory().GetCulture(Device.MemoryMapKey);
            return Culture == null ? Key : Culture.GetUserName(Key);
        }
    }
}
