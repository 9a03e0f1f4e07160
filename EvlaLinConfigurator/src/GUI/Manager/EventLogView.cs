/*
 * Displays a device's event log as a closable tab and can copy it as text to the clipboard.
 * ViewTask runs inside the task framework: unless cancelled, it calls Create and passes the new
 * view to GuiMng as the selected settings view. Create resolves a culture source from the
 * handler's configuration and wraps each log entry in an item view. The item view chosen depends
 * on whether the entry is invalid, carries J1939 data, or is a plain event. Item views format
 * their own text and read the item count and culture source back from the parent view. A static
 * list holds every open view until its tab is closed through DestroyView.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using EvlaLinConfigurator.GUI;
using EvlaLinConfigurator.Main.EventLog;
using EvlaLinConfigurator.Main.Entity;
using EvlaLinConfigurator.UiCore.ConfigMng;
using ZenteVel;
using ZenteVel.Culture;
using ZenteVel.Devices;
using ZenteVel.EventLog;
using ZenteVel.GUI;
using ZenteVel.Logging;
using ZenteVel.Tasks;
using ZenteVel.Versioning;

namespace EvlaLinConfigurator.GUI.Manager
{
    // EventLog viewer

    internal class EventLogView : ViewBase, GuiMng.IGuiTab
    {

        /// <summary>
        /// Supplies the event entries and the configuration source used for culture lookups and
        /// header names.
        /// </summary>
        private EventLogHandler _Handler;

        private ICultureSource _CultureSrc;

        private DeviceIdent _DeviceId;

        /// <summary>
        /// One item view per handler entry, in the handler's order; its count is the total shown in
        /// each "n of total" line.
        /// </summary>
        private List<EventLogItemView> _ItemViews = new();

        /// <summary>
        /// Keeps each created view reachable until DestroyView removes it when the user closes the
        /// tab.
        /// </summary>
        private static readonly List<EventLogView> _EventLogViews = new();

        private Command _CopyToClipBoard;

        internal class ViewTask : TaskBase
        {
            private DeviceIdent _DeviceId;

            private EventLogHandler _Handler;

            internal static ITask Create(EventLogHandler Handler, DeviceIdent DeviceId)
            {
                return new ViewTask(Handler, DeviceId);
            }

            private ViewTask(EventLogHandler Handler, DeviceIdent DeviceId)
            {
                _Handler = Handler;
                _DeviceId = DeviceId;
            }

            /// <summary>
            /// Reports Canceled with a user-cancel error if cancellation was already requested, and
            /// otherwise opens the view and reports Done. In both cases it raises a Detail update
            /// afterwards.
            /// </summary>
            public override void Start(ITask Source, CancellationToken Token)
            {
                Log.Logger.LogEvent(LogEventType.Including, 0, "EventLOgView>Start. Entered Method.");

                if ((Token.IsCancellationRequested))
                {
                    _Result = TaskResult.Canceled;
                    _Error = TaskError.USER_CANCELED;
                    Log.Logger.LogEvent(LogEventType.Including, 0, "EventLOgView>User Canceled.");
                }
                else
                {
                    Log.Logger.LogEvent(LogEventType.Including, 0, "EventLOgView>Start. Executing task.");
                    // Create also registers the view as a tab, so this call both builds the tab
                    // and selects it.
                    GuiMng.SelectSettingsView(EventLogView.Create(_Handler, _DeviceId));
                    _Result = TaskResult.Done;
                }

                OnUpdate(TaskUpdateType.Detail);
            }
        }

        /// <summary>
        /// Builds the view and its item views, registers it in the static list and creates its tab.
        /// Because it adds the tab itself, a caller must not add the view again.
        /// </summary>
        internal static EventLogView Create(EventLogHandler Handler, DeviceIdent DeviceId)
        {
            EventLogView _View = new EventLogView();
            _View._Handler = Handler;
            _View._DeviceId = DeviceId;

            // The culture factory is asked twice: once for the culture type, which picks the
            // culture source from the configuration, and once to build the culture for the
            // configuration's memory map.
            _View._CultureSrc = UiCore.ConfigMng.CultureMng.Get().Factory().GetCulture(Handler.ConfigSource.ConfigInfo.MemoryMap, Handler.ConfigSource.GetCultureSrc(UiCore.ConfigMng.CultureMng.Get().Factory().CultureType));

            foreach (EventLogListItem _EventLogData in _View._Handler.EventLog)
            {
                EventLogItemView _EventLogItemView;

                // Invalid entries are tested first, so an invalid entry never reaches the J1939
                // check or the plain formatter, which read its data fields.
                if (_EventLogData.ListTypeCulture == "Invalid")
                {
                    // Positions are one-based: in a log of three entries the first becomes 1 and
                    // the last 3.
                    _EventLogItemView = new EventLogInvalidItemView(_View, _View._Handler.EventLog.IndexOf(_EventLogData) + 1);
                }
                else if (_EventLogData.GetData("J1939-SPN") is not null)
                {
                    _EventLogItemView = new J1939ItemView(_View, _EventLogData, _View._Handler.EventLog.IndexOf(_EventLogData) + 1);
                }
                else
                {
                    _EventLogItemView = new EventLogItemView(_View, _EventLogData, _View._Handler.EventLog.IndexOf(_EventLogData) + 1);
                }

                _View._ItemViews.Add(_EventLogItemView);
            }

            _EventLogViews.Add(_View);

            GuiMng.CreateTabView(_View, false);

            return _View;
        }

        internal EventLogView()
        {
            _CopyToClipBoard = new Command(CmdCopyToClipBoard, true);
        }

        internal ICultureSource CultureSrc
        {
            get
            {
                return _CultureSrc;
            }
        }

        internal int NumberOfItems
        {
            get
            {
                return _ItemViews.Count;
            }
        }

        public List<EventLogItemView> EventLog
        {
            get
            {
                return _ItemViews;
            }
        }

        /// <summary>
        /// Trigger property bound to the tab's close button. Writing true asks for confirmation,
        /// and only a Yes answer removes the tab; reading always yields false.
        /// </summary>
        public bool CloseButtonActivated
        {
            get
            {
                return false;
            }
            set
            {
                if ((value))
                {
                    if ((MessageBox.Show("Are you sure you want to close this tab?", "Closing Tab", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
                    {
                        DestroyView();
                    }
                }
            }
        }

        public string ConfigUserName
        {
            get
            {
                return _CultureSrc.GetUserName(_Handler.ConfigSource.GetConfigNameCultureKey());
            }
        }

        public string ConfigVersionUserName
        {
            get
            {
                return _CultureSrc.GetUserName(_Handler.ConfigSource.GetConfigVersionCultureKey());
            }
        }

        public string MemMapUserName
        {
            get
            {
                return _CultureSrc.GetMemMapUserName();
            }
        }

        public string MemMapVersionUserName
        {
            get
            {
                // Converts each memory-map version from the configuration to a display name and
                // joins them with commas, for example "A,B" for two versions.
                return string.Join(",", _CultureSrc.GetUserNames(FwVersion.Create(_Handler.ConfigSource.ConfigInfo.MemMapVersions).ToArray()));
            }
        }

        public string DeviceType
        {
            get
            {
                return DeviceEntity.GetDeviceTypeUserName(_DeviceId.DeviceId);
            }
        }

        public string SerialNumber
        {
            get
            {
                // The separator is part of the value, so the view can place the serial number
                // straight after the device type.
                return " - " + DeviceEntity.GetSerial(_DeviceId.DeviceId);
            }
        }

        public string FirmwareVersion
        {
            get
            {
                return "Firmware: " + DeviceEntity.GetFirmwareVersion(_DeviceId.DeviceId);
            }
        }

        public string HardwareVersion
        {
            get
            {
                return "Hardware: " + DeviceEntity.GetHardwareVersion(_DeviceId.DeviceId);
            }
        }

        /// <summary>
        /// Each item adds two newlines, its "n of total" line, another newline and its body. With
        /// no items the result stays null.
        /// </summary>
        internal string CopyEventLog()
        {
            string _RetVal = null;
            foreach (var _EventLogItemView in EventLog)
            {
                _RetVal += "\n\n" + _EventLogItemView.PosPlusTotalEvents + "\n" + _EventLogItemView.Body;
            }

            return _RetVal;
        }

        private void DestroyView()
        {
            // Removes the tab and then the static reference; after this the view is no longer
            // tracked by this class.
            GuiMng.RemoveTabFromList(this);
            _EventLogViews.Remove(this);
        }

        public string GetTabName()
        {
            return "Event History";
        }

        private void CmdCopyToClipBoard()
        {
            string _ClipBoardData = CopyEventLog();

            // An empty log yields null, so nothing is copied and no error message is shown.
            if (!string.IsNullOrEmpty(_ClipBoardData))
            {
                bool _Success = false;

                // Tries up to ten times, waiting 10 ms after each COMException with this specific
                // error code. Any other exception is not caught and propagates. A successful set
                // reaches the break and ends the loop.
                for (int _i = 0; _i < 10; _i++)
                {
                    try
                    {
                        Clipboard.SetText(_ClipBoardData);
                        _Success = true;

                    }
                    catch (COMException Ex) when (Ex.ErrorCode == -2147221040)
                    {
                        Thread.Sleep(10);
                        continue;
                    }

                    break;
                }

                if ((_Success is false))
                {
                    MessageBox.Show("The clipboard may be opened by another program. Try again latter.", "Error copying to Clipboard");
                }
            }
        }

        public Command CCopyToClipBoard
        {
            get
            {
                return _CopyToClipBoard;
            }
        }
    }

    // Event Log item data

    class EventLogItemView
    {

        /// <summary>
        /// Null for the invalid-entry subclass, which is why that subclass overrides Body.
        /// </summary>
        protected EventLogListItem _ListItemData;

        protected EventLogView _EventLogView;

        protected int _ItemPosition;

        internal EventLogItemView(EventLogView View, EventLogListItem ListItemData, int Position)
        {
            _EventLogView = View;
            _ListItemData = ListItemData;
            _ItemPosition = Position;
        }

        /// <summary>
        /// Reads the total from the parent view on every call. For example, position 2 in a
        /// five-item log gives "2 of 5".
        /// </summary>
        public string PosPlusTotalEvents
        {
            get
            {
                return Convert.ToString(_ItemPosition) + " of " + Convert.ToString(_EventLogView.NumberOfItems);
            }
        }

        /// <summary>
        /// Produces two lines: the list type and the title joined by " - ", then the month name,
        /// date and time. The date and time are separated by two spaces.
        /// </summary>
        public virtual string Body
        {
            get
            {
                string _ListType = _ListItemData.ListTypeCulture;
                string _ListTypeUserName = _EventLogView.CultureSrc.GetUserName(_ListType);

                string _TitleUserName = null;

                var TitleItem = _ListItemData.Find("Title");

                if (!(TitleItem is null))
                {
                    // A dynamic title is shown as stored. A static one is treated as a culture key
                    // and falls back to the raw key when no name is found.
                    if ((TitleItem._IsDynamic))
                    {
                        _TitleUserName = TitleItem._Value;
                    }
                    else
                    {
                        _TitleUserName = _EventLogView.CultureSrc.GetUserName(TitleItem._Value) ?? TitleItem._Value;
                    }
                }

                string _MonthUserName;
                // Maps the month numbers "1" to "12" to English names; any other value, including
                // a missing one, becomes "Unknown month.".
                switch (_ListItemData.GetData("Month"))
                {
                    case "1":
                        {
                            _MonthUserName = "January";
                            break;
                        }

                    case "2":
                        {
                            _MonthUserName = "February";
                            break;
                        }

                    case "3":
                        {
                            _MonthUserName = "March";
                            break;
                        }

                    case "4":
                        {
                            _MonthUserName = "April";
                            break;
                        }

                    case "5":
                        {
                            _MonthUserName = "May";
                            break;
                        }

                    case "6":
                        {
                            _MonthUserName = "June";
                            break;
                        }

                    case "7":
                        {
                            _MonthUserName = "July";
                            break;
                        }

                    case "8":
                        {
                            _MonthUserName = "August";
                            break;
                        }

                    case "9":
                        {
                            _MonthUserName = "September";
                            break;
                        }

                    case "10":
                        {
                            _MonthUserName = "October";
                            break;
                        }

                    case "11":
                        {
                            _MonthUserName = "November";
                            break;
                        }

                    case "12":
                        {
                            _MonthUserName = "December";
                            break;
                        }

                    default:
                        {
                            _MonthUserName = "Unknown month.";
                            break;
                        }
                }

                string _Date = _ListItemData.GetData("Date");
                string _Time;
                // Parses the minute and pads it to two digits, so "7" becomes "07".
                string _Minute = Convert.ToInt16(_ListItemData.GetData("Minute")).ToString("00");

                // Entries without a 24-hour "Hour" field use the 12-hour fields. An AmPm value of
                // 0 means AM and any other value means PM, so hour "3", minute "7" and AmPm "1"
                // give "3:07 PM".
                if (_ListItemData.GetData("Hour") is null)
                {
                    _Time = _ListItemData.GetData("Hour-12Hr") + ":" + _Minute + " " + ((Convert.ToInt32(_ListItemData.GetData("AmPm")) == 0) ? "AM" : "PM");
                }
                else
                {
                    _Time = _ListItemData.GetData("Hour") + ":" + _Minute;
                }

                return _ListTypeUserName + " - " + _TitleUserName + "\n" + _MonthUserName + " " + _Date + "  " + _Time;
            }
        }

    }

    // Event Log item data

    class J1939ItemView : EventLogItemView
    {
        /// <summary>
        /// Used for entries that carry a "J1939-SPN" data field, as chosen in EventLogView.Create.
        /// </summary>
        internal J1939ItemView(EventLogView View, EventLogListItem ListItemData, int Position) : base(View, ListItemData, Position)
        {
        }

        public override string Body
        {
            get
            {
                string SPN = "SPN " + _ListItemData.GetData("J1939-SPN");

                string FMI = "FMI " + _ListItemData.GetData("J1939-FMI");

                string _OC = "OC " + _ListItemData.GetData("J1939-OC");

                // Adds a third line to the standard body. For example, SPN "100", FMI "1" and OC
                // "2" give "SPN 100 FMI 1 OC 2".
                return base.Body + "\n" + SPN + " " + FMI + " " + _OC;
            }
        }
    }

    /// <summary>
    /// Stands in for an entry whose list type is "Invalid". It has no entry data, so only its
    /// position and the fixed error text are shown.
    /// </summary>
    class EventLogInvalidItemView : EventLogItemView
    {
        internal EventLogInvalidItemView(EventLogView View, int Position) : base(View, null, Position)
        {
            _EventLogView = View;
            _ItemPosition = Position;
        }

        /// <summary>
        /// Must not call the base Body, which reads the entry data that this subclass does not
        /// have.
        /// </summary>
        public override string Body
        {
            get
            {
                return "Error - event could not be loaded.";
            }
        }
    }
}
