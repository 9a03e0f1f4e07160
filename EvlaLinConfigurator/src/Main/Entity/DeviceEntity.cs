/*
 * Tracks the controllers that a USB device factory finds and runs read, write, erase, DFU and
 * other requests against them as tasks. FindDevices creates the static entity list and the
 * factory, subscribes to the factory's device, message and progress events, and then starts it.
 * DeviceUpdate then creates, re-binds or re-initialises entities as devices are inserted, changed
 * or removed, and reports each change through DeviceListUpdate. A task is made by one of the
 * CreateTask, CreateWriteTask or CreateReadTask helpers, which add it to the shared _CurrentTasks
 * list. Its Start method then fills in the request data and sends it. MessageUpdate and
 * ProgressUpdate match factory replies to tasks by request id. FindDevices must run before any
 * lookup, because the entity list only exists after it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IxriLix.Device_Factory;
using ZenteVel.Devices;
using System.Globalization;
using IxriLix.Main;
using IxriLix.Main.Logging;
using ZenteVel.Logging;
using ZenteVel.Package;
using ZenteVel.Package.Device;
using ZenteVel.Culture;
using IxriLix.Device;
using ZenteVel.Memory;
using ZenteVel.Setting;
using ZenteVel.ConfigSettings.Settings;
using ZenteVel.Package.Manifest;
using ZenteVel.ConfigMng;
using EvlaLinConfigurator.UiCore.ConfigMng;
using DevFactory = IxriLix.Device_Factory;
using Entry_Point = IxriLix.Main.Entry_Point;
using Packages = ZenteVel.Package;
using EvlaLinConfigurator.Main.Entity;
using System.Threading;
using ZenteVel.Tasks;
using ZenteVel.Versioning;
using EvlaLinConfigurator.UiCore;

namespace EvlaLinConfigurator.Main.Entity
{
    //********************************************************************************************
    //***** Public Classes
    //********************************************************************************************
    public class DeviceEntity
    {
        /// <summary>
        /// The kind of change reported through DeviceListUpdate. New comes from DeviceUpdate when
        /// an entity is created, Updated from Changed and Removed device events, and Removed from
        /// Close.
        /// </summary>
        internal enum DeviceListStatus
        {
            New,
            Updated,
            Removed
        }

        /// <summary>
        /// Payload for DeviceListUpdate. DeviceEnt is null for the Removed status raised by Close.
        /// It can also be null for Updated when a Changed event names a driver id that no listed
        /// entity has.
        /// </summary>
        internal class DeviceListUpdateEventArgs : EventArgs
        {
            private DeviceListStatus _Status;
            private int _DeviceId;
            private DeviceEntity _DeviceEnt;

            public DeviceListStatus Status
            {
                get { return _Status; }
                set { _Status = value; }
            }

            public int DeviceId
            {
                get { return _DeviceId; }
                set { _DeviceId = value; }
            }

            public DeviceEntity DeviceEnt
            {
                get { return _DeviceEnt; }
                set { _DeviceEnt = value; }
            }
        }

        /// <summary>
        /// One request to one device. It is configured by one Create method, run by Start, and
        /// finished later by DataRecieved when the factory reports back. Through ITaskData and
        /// ITaskSource it can also serve as the data or settings source that a following task's
        /// Start reads from its Source argument.
        /// </summary>
        public class Task : TaskBase, ITaskSource, ITaskData, ITaskProgress
        {
            private ITaskType _TaskType;
            private DeviceIdent _DeviceId;
            private DeviceEntity _Device;
            /// <summary>
            /// The request sent to the factory. Its GetId is the key that FindCurrentTask uses to
            /// route factory events back to this task. On success it is replaced by the returned
            /// request, so GetOutputDs returns the device's reply.
            /// </summary>
            private Entry_Point.DataRequest _Request;
            /// <summary>
            /// Set by CreateWriteEepromTask, or copied from the source task in Start. When it is
            /// present, Start builds the bytes to write from these settings.
            /// </summary>
            private Settings _Settings;
            /// <summary>
            /// Control key passed to FindControl when a write is built. It is null when the task
            /// comes from the shorter CreateTask overloads.
            /// </summary>
            private string _SettingKey;
            /// <summary>
            /// Config requested by CreateReadTask. It may be null, and ChooseConfig then falls back
            /// to the device's current config key.
            /// </summary>
            private ConfigXmlInfo _ConfigToUse;
            /// <summary>
            /// Token source whose token is handed to SendMessage. CancelRequested cancels it only
            /// for read-type tasks.
            /// </summary>
            private CancellationTokenSource _ChildTokenSrc;
            /// <summary>
            /// Last progress value delivered by ProgressUpdate, returned by GetProgress.
            /// </summary>
            private int _Progress;

            internal DeviceEntity Device
            {
                get { return _Device; }
            }

            internal Entry_Point.DataRequest Request
            {
                get { return _Request; }
                set { _Request = value; }
            }

            public ITaskType TaskType
            {
                get { return _TaskType; }
            }

            #region TaskOverrides
            /// <summary>
            /// Sets up a generic task. The request type comes from GetDataRequestEnumFromTaskType,
            /// so an unmapped task type throws here at creation rather than in Start. Data may be
            /// null: Start then builds the read layout for ReadEeprom, or builds the write from
            /// settings for a Write request.
            /// </summary>
            internal void CreateTask(DeviceIdent DeviceId, ITaskType Type, Mem Data, string SettingKey)
            {
                _DeviceId = DeviceId;
                _TaskType = Type;
                this._SettingKey = SettingKey;

                _Request = new Entry_Point.DataRequest();
                _Request.Type = GetDataRequestEnumFromTaskType(Type);
                _Request.Priority = Entry_Point.PriorityEnum.Low;
                _Request.Data = Data;
            }

            /// <summary>
            /// With _Settings set and Data null, Start skips the source-task checks and builds the
            /// EEPROM image straight from these settings.
            /// </summary>
            internal void CreateWriteEepromTask(DeviceIdent DeviceId, Settings Data)
            {
                _DeviceId = DeviceId;
                _TaskType = ITaskType.WriteEeprom;
                _Settings = Data;

                _Request = new Entry_Point.DataRequest();
                _Request.Type = Entry_Point.RequestTypeEnum.Write;
                _Request.Priority = Entry_Point.PriorityEnum.Low;
                _Request.Data = null;
            }

            /// <summary>
            /// Data stays null so that Start asks the UI host of the chosen config for the memory
            /// layout to read.
            /// </summary>
            internal void CreateReadTask(DeviceIdent DeviceId, ConfigXmlInfo ConfigInfo)
            {
                _DeviceId = DeviceId;
                _TaskType = ITaskType.ReadEeprom;
                _ConfigToUse = ConfigInfo;

                _Request = new Entry_Point.DataRequest();
                _Request.Type = Entry_Point.RequestTypeEnum.Read;
                _Request.Priority = Entry_Point.PriorityEnum.Low;
                _Request.Data = null;
            }

            /// <summary>
            /// This is called from MessageUpdate for every update on this task's request. InBoot
            /// and UnkownDevice only refresh the top-line message and return, and Paused and
            /// Resumed (the driver reconnecting) only return, so the task stays pending until Ok
            /// or another status arrives.
            /// </summary>
            internal void DataRecieved(Entry_Point.DataRequest Dr, MessageUpdateType UpdateType)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity>DataRecieved. Started.");
                //Only if data has recieved not cancel/fail
                if (UpdateType == MessageUpdateType.InBoot)
                {
                    OnHmiUpdate(TaskHmiGuiType.TopLine, TaskHmiMode.GuiMessageDisableCancel);
                    return;
                }
                else if (UpdateType == MessageUpdateType.UnkownDevice)
                {
                    OnHmiUpdate(TaskHmiGuiType.TopLine, TaskHmiMode.GuiMessageEnableCancel);
                    return;
                }
                else if (UpdateType == MessageUpdateType.Paused || UpdateType == MessageUpdateType.Resumed)
                    return;
                else if (UpdateType == MessageUpdateType.Ok)	//Success
                {
                    // On Ok, the request returned by the factory replaces the one that was sent,
                    // so GetOutputDs and GetSettings work on the device's reply.
                    _Result = TaskResult.Success;
                    this.Request = Dr;

                    // TaskEnding is raised for both success and failure; the _Result and _Error
                    // values set just before it tell the outcome apart.
                    OnUpdate(TaskUpdateType.TaskEnding);
                }
                else				//Failure
                {
                    _Result = TaskResult.Fail;

                    // Any other status (Error) counts as a failure. It is reported as a cancel
                    // only if this task's token was cancelled, and as a communications fault
                    // otherwise.
                    if (_Cancel.IsCancellationRequested)
                    {
                        _Error = ErrorCodes.CancelRequested;

                        Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity>DataRecieved. Cancelled.");
                        OnHmiUpdate(TaskHmiGuiType.TopLine, TaskHmiMode.GuiMessageEnableCancel);
                    }
                    else
                    {
                        _Error = ErrorCodes.CommunicationsFailed;

                        Log.Logger.LogEvent(LogEventType.Error, 0, "DeviceEntity>DataRecieved. Comm failure.");
                    }

                    OnUpdate(TaskUpdateType.TaskEnding);
                }
            }

            /// <summary>
            /// Called from ProgressUpdate. It stores the value first, so a listener reacting to
            /// ProgressChange reads the new figure through GetProgress.
            /// </summary>
            internal void UpdateProgress(int Progress)
            {
                _Progress = Progress;
                OnUpdate(TaskUpdateType.ProgressChange);
            }

            /// <summary>
            /// Maps a task type to the factory's request type. Several task types share one request
            /// type; for example, UpgradeFirmware and EnterDfuMode both send Dfu, and three read
            /// kinds all send Read. Any type not listed throws.
            /// </summary>
            private Entry_Point.RequestTypeEnum GetDataRequestEnumFromTaskType(ITaskType TaskType)
            {
                switch (TaskType)
                {
                    case ITaskType.ReadEeprom:
                    case ITaskType.ReadAllBlocks:
                    case ITaskType.PrimaryLogRead:
                        return Entry_Point.RequestTypeEnum.Read;
                    case ITaskType.WriteEeprom:
                    case ITaskType.WriteBlocks:
                        return Entry_Point.RequestTypeEnum.Write;
                    case ITaskType.UpgradeFirmware:
                    case ITaskType.EnterDfuMode:
                        return Entry_Point.RequestTypeEnum.Dfu;
                    case ITaskType.ResetDevice:
                        return Entry_Point.RequestTypeEnum.ResetDevice;
                    case ITaskType.StoreClockTime:
                        return Entry_Point.RequestTypeEnum.ChangeTime;
                    case ITaskType.StoreClockDate:
                        return Entry_Point.RequestTypeEnum.ChangeDate;
                    case ITaskType.GetRawData:
                        return Entry_Point.RequestTypeEnum.FetchDeviceData;
                    case ITaskType.EraseEeprom:
                        return Entry_Point.RequestTypeEnum.EraseEeprom;
                    case ITaskType.EraseBlocks:
                        return Entry_Point.RequestTypeEnum.EraseCustomerBlocks;
                    default:
                        throw new Exception("GetDataRequestEnumFromTaskType in DeviceEntity: enum not supported.");
                }
            }

            #endregion

            /// <summary>
            /// Prepares the request and sends it. When a Source task is given, it supplies the
            /// data: its output memory for WriteBlocks, or its settings for a write that has no
            /// data yet. Each early exit raises TaskEnding with _Error set. A request that is sent
            /// leaves _Result as Pending until DataRecieved settles it.
            /// </summary>
            public override void Start(ITask Source, CancellationToken Token)
            {
                Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity.Task>Start. Entered Method. DeviceId: {0}.", _DeviceId);

                // Kept so that DataRecieved can tell a cancelled task from a communication
                // failure.
                _Cancel = Token;

                Token.Register(this.CancelRequested);

                // The result starts as Fail, so every early return below reports failure. The one
                // exception is the empty-write path, which sets Success.
                _Result = TaskResult.Fail;

                //if here quit
                if (Token.IsCancellationRequested)
                {
                    _Error = ErrorCodes.CancelRequested;

                    OnUpdate(TaskUpdateType.TaskEnding);

                    Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity.Task>Start. User Canceled. DeviceId: {0}.", _DeviceId);
                    return;
                }

                // The entity is looked up by identity when the task runs, not when it was created.
                _Device = GetDeviceEntity(_DeviceId);

                //if no ds then get it
                if (_TaskType == ITaskType.ReadEeprom && _Request.Data == null)
                {
                    var ui = ConfigUiHostFactory.Create(_Device.ChooseConfig(_ConfigToUse));

                    Mem desiredConfigLayout = ui.GetMemoryForRead();

                    _Request.Data = desiredConfigLayout;
                }
       

                // The request targets the entity's current driver id, taken from _Device rather
                // than from _DeviceId.
                _Request.Device = _Device.DeviceId;

                // WriteBlocks copies the source task's raw output memory unchanged. Because the
                // duplicate removal and empty check sit in the branch below, they are not applied
                // to it, and no memory-map comparison is made.
                if (_TaskType == ITaskType.WriteBlocks)
                {
                    ITaskData MyTask = Source as ITaskData;

                    if (MyTask == null)
                    {
                        _Error = ErrorCodes.NoDataSource;

                        OnUpdate(TaskUpdateType.TaskEnding);
                        return;
                    }

                    if (MyTask.IsDsAvailable() == false)
                    {
                        _Error = ErrorCodes.NoSourceData;

                        OnUpdate(TaskUpdateType.TaskEnding);
                        return;
                    }

                    _Request.Data = MyTask.GetOutputDs();
                }
                else if (_Request.Type == Entry_Point.RequestTypeEnum.Write)
                {
                    //Get settings to build desired config
                    if (_Request.Data == null)
                    {
                        ConfigUiHost ConfigUi;

                        //Its a mess to use a single setting so we just write everything
                        if (_Settings == null)
                        {
                            ITaskData MyTask = Source as ITaskData;

                            if (MyTask == null)
                            {
                                _Error = ErrorCodes.NoDataSource;

                                OnUpdate(TaskUpdateType.TaskEnding);
                                return;
                            }

                            if (MyTask.IsSettingsAvailable() == false)
                            {
                                _Error = ErrorCodes.NoSourceData;

                                OnUpdate(TaskUpdateType.TaskEnding);
                                return;
                            }

                            ITaskSource Ts = Source as ITaskSource;

                            if (Ts == null)
                            {
                                _Error = TaskError.DEVICE_ITASKSOUCE_NOT_SUPPORTED;

                                OnUpdate(TaskUpdateType.TaskEnding);
                                return;
                            }

                            // Compares the source's config memory map with this device's. For
                            // example, settings read from a model with a different map end the
                            // task with IncomptibleDataMemMap and nothing is written.
                            if (Ts.GetConfigInfo().MemoryMap != _Device._ConfigInfo.MemoryMap)
                            {
                                _Error = ErrorCodes.IncomptibleDataMemMap;

                                OnUpdate(TaskUpdateType.TaskEnding);
                                return;
                            }

                            _Settings = MyTask.GetSettings();
                        }

                        //Build eeprom to write
                        ConfigUi = ConfigUiHostFactory.Create(_Device.ChooseConfig(_Settings.GetConfigInfo));

                        // The UI host for the chosen config is loaded with the settings. It then
                        // produces the bytes to write for the control found by _SettingKey,
                        // together with the device's current raw data from DeviceBuffer.
                        ConfigUi.Update(_Settings);
                        _Request.Data = ConfigUi.GetInfoForWrite((ConfigUiItem)ConfigUi.FindControl(_SettingKey), DeviceBuffer.GetRawData(_Device.DeviceIdent));
                    }

                    //Cut redundancy to improve speed
                    _Request.Data.RemoveDuplicates();

                    //Remove useless writes (can happen if a control passes [Guess, Unknown] as valid settings)
                    if (_Request.Data.IsEmpty())
                    {
                        Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity.Task>Start. No data to read/write. Skipping read/write. DeviceId: {0}.", _DeviceId);
                        _Result = TaskResult.Success;
                        OnUpdate(TaskUpdateType.TaskEnding);
                        return;
                    }
                }

                //if here quit
                if (Token.IsCancellationRequested)
                {
                    Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity.Task>Start. User Canceled (end). DeviceId: {0}.", _DeviceId);
                    _Error = ErrorCodes.CancelRequested;

                    OnUpdate(TaskUpdateType.TaskEnding);
                    return;
                }

                //Send msg
                Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity>Start. MessageId: {0}, Message Type: {1}, DeviceId: {2}.", _Request.GetId, _Request.Type, _Request.Device);

                // A fresh child source is made for each send. A cancel of the task token reaches
                // the factory only through CancelRequested.
                _ChildTokenSrc = new CancellationTokenSource();

                // SendMessage returning true is treated as failure here: true ends the task with
                // CommunicationsFailed, and false leaves it Pending.
                if (_IxriLix.SendMessage(_Request, _ChildTokenSrc.Token) == true)
                {
                    _Error = ErrorCodes.CommunicationsFailed;

                    OnUpdate(TaskUpdateType.TaskEnding);

                    Log.Logger.LogEvent(LogEventType.Error, 0, "DeviceEntity>Start. SendMessage Error. Invalid device.");
                    return;
                }
                else
                    _Result = TaskResult.Pending;
            }

            /// <summary>
            /// This callback is registered in Start before _ChildTokenSrc is created. If the token
            /// is cancelled in that window, there is no child source yet, so nothing is cancelled.
            /// </summary>
            private void CancelRequested()
            {
                // Only read-type tasks pass the cancel on to the factory; writes, erases, resets
                // and DFU are left to run. For those, a cancel shows up only as the
                // CancelRequested error if DataRecieved later gets a failure.
                if (_TaskType == ITaskType.ReadEeprom || _TaskType == ITaskType.ReadAllBlocks || _TaskType == ITaskType.GetRawData)
                    _ChildTokenSrc?.Cancel();
            }


            #region ITaskSource Implimented

            /// <summary>
            /// Returns the device's current config info, or null when the device has no config
            /// source.
            /// </summary>
            public ConfigXmlInfo GetConfigInfo()
            {
                if (_Device.ConfigSrc == null)
                    return null;
                return _Device._ConfigSrc.ConfigInfo;
            }

            #endregion

            #region ITaskData Implimented
            /// <summary>
            /// Data counts as available once the request holds memory. That memory may have been
            /// supplied at creation, built in Start, or returned by the device on Ok.
            /// </summary>
            public bool IsDsAvailable()
            {
                if (_Request.Data == null)
                    return false;

                return true;
            }

            public Mem GetOutputDs()
            {
                return _Request.Data;
            }
            #endregion

            #region ITaskSettings Implimented
            /// <summary>
            /// Uses the same test as IsDsAvailable, because GetSettings derives its settings from
            /// the request data.
            /// </summary>
            public bool IsSettingsAvailable()
            {
                if (_Request.Data == null)
                    return false;

                return true;
            }

            /// <summary>
            /// Turns the request memory back into settings through a UI host. The config is the one
            /// ChooseConfig picks for a requested config, or else the device's current config, so
            /// it matches the layout used for the read.
            /// </summary>
            public Settings GetSettings()
            {
                ConfigUiHost ConfigUi;
                string cfgKey;

                if (_ConfigToUse != null)
                    cfgKey = _Device.ChooseConfig(_ConfigToUse);
                else
                    cfgKey = _Device._ConfigSrc.ConfigInfo.Key;

                ConfigUi = ConfigUiHostFactory.Create(cfgKey);

                ConfigUi.Update(_Request.Data);

                return ConfigUi.GetSettings();
            }
            #endregion

            #region ITaskProgress Implemented

            public bool HasProgress()
            {
                return true;
            }

            public int GetProgress()
            {
                return _Progress;
            }
            #endregion
        }

        //********************************************************************************************
        //***** Public properties
        //********************************************************************************************


        public DeviceIdent DeviceIdent
        {
            get
            {
                // Built fresh on every read from the device-info key and the driver's serial and
                // id. After DeviceUpdate re-binds _DriverDevice, the identity therefore carries
                // the new driver id.
                return new DeviceIdent(this._DeviceInfo.Key, _DriverDevice.HidSerialNumber, _DriverDevice.DeviceId);
            }
        }

        public ConfigSource ConfigSrc
        {
            get
            {
                return _ConfigSrc;
            }
        }

        public ICultureSource Culture
        {
            get
            {
                return _Culture;
            }
        }

        //********************************************************************************************
        //***** Private Vars
        //********************************************************************************************

        private static DevFactory.EvlaLinUsbDeviceFactory _IxriLix;
        /// <summary>
        /// Created by FindDevices. Entities are added by CreateDeviceEntity and removed only by
        /// Close, so an unplugged device stays listed with Removed status.
        /// </summary>
        private static List<DeviceEntity> _DeviceEntities;
        /// <summary>
        /// Shared by all devices. FindCurrentTask searches it by request id whichever entity it is
        /// called on.
        /// </summary>
        private static readonly List<Task> _CurrentTasks = new List<Task>(1);

        private DeviceXmlInfo _DeviceInfo;
        private ConfigXmlInfo _ConfigInfo;
        /// <summary>
        /// The driver's view of the device. It is replaced when a known device reappears under a
        /// new driver id.
        /// </summary>
        private sDeviceInfo _DriverDevice;
        private ConfigSource _ConfigSrc;
        private ICultureSource _Culture;
        /// <summary>
        /// Set when a Dfu request ends Ok or Fail. It takes priority in Status and is cleared when
        /// the device comes back.
        /// </summary>
        private bool _InDfuMode = false;
        private bool _IsDisposed = false;


        #region STATIC PUBLIC Methods

        /// <summary>
        /// Replaces the entity list, so calling this again drops any earlier entities. The factory
        /// searches for the VID/PID pair of every hardware id in the manifest, and the handlers are
        /// attached before Start so its first events reach them.
        /// </summary>
        public static void FindDevices()
        {
            _DeviceEntities = new List<DeviceEntity>();

            RcDLog.SetLogger(new IxriLixLogger());

            _IxriLix = new DevFactory.EvlaLinUsbDeviceFactory(GetUsbDevicesToSearchFor(ConfigManifestMng.Get().GetAllDevices()));

            _IxriLix.DeviceInfoUpdateEvent += new DevFactory.EvlaLinUsbDeviceFactory.DeviceInfoEventHandler(DeviceUpdate);
            _IxriLix.MessageUpdateEvent += new DevFactory.EvlaLinUsbDeviceFactory.MessageUpdateHandler(MessageUpdate);
            _IxriLix.ProgressUpdateEvent += new DevFactory.EvlaLinUsbDeviceFactory.ProgressUpdateHandler(ProgressUpdate);

            _IxriLix.Start();
        }
        
        public static void TerminateDevices()
        {
            if (_IxriLix != null)
                _IxriLix.Terminate();
        }

        #endregion

        #region STATIC PUBLIC Properties

        /// <summary>
        /// Returns the live list itself, not a copy.
        /// </summary>
        static internal List<DeviceEntity> DeviceList
        {
            get { return _DeviceEntities; }
        }

        static internal DevFactory.EvlaLinUsbDeviceFactory Factory
        {
            get { return _IxriLix; }
        }

        #endregion

        #region STATIC PUBLIC Events

        /// <summary>
        /// Raised from the factory's device handler and from Close.
        /// </summary>
        static internal event DeviceListUpdateHandler DeviceListUpdate;

        /// <summary>
        /// The sender passed is the class name as a string, not an object.
        /// </summary>
        static private void OnDeviceListUpdate(int DeviceId, DeviceListStatus Status, DeviceEntity DeviceEnt)
        {
            DeviceListUpdateEventArgs e = new DeviceListUpdateEventArgs();

            e.DeviceId = DeviceId;
            e.Status = Status;
            e.DeviceEnt = DeviceEnt;

            if (DeviceListUpdate != null)
                DeviceListUpdate(nameof(DeviceEntity), e);
        }

        static internal event EventHandler MessageRecieved;

        /// <summary>
        /// Raised only for an Ok reply, with the task as sender. MessageUpdate raises it before the
        /// task processes the reply.
        /// </summary>
        static private void OnMessageUpdate(Task task)
        {
            
            EventArgs e = new EventArgs();

            if (MessageRecieved != null)
                MessageRecieved(task, e);
        }

        #endregion

        #region STATIC PUBLIC Methods

        /// <summary>
        /// Scans the whole list and keeps the last match, so if two entities share a driver id the
        /// later one wins. It returns null when there is no match.
        /// </summary>
        static public DeviceEntity GetDeviceEntity(int DeviceId)
        {
            DeviceEntity CurDevice = null;

            foreach (DeviceEntity Device in _DeviceEntities)
            {
                if (Device._DriverDevice.DeviceId == DeviceId)
                    CurDevice = Device;
            }

            return CurDevice;
        }

        /// <summary>
        /// Unlike GetDeviceEntity, this returns the first matching entity's identity. It returns
        /// null when there is no match.
        /// </summary>
        static public DeviceIdent GetDeviceId(int DeviceId)
        {
            DeviceIdent ident = null;

            foreach (DeviceEntity Device in _DeviceEntities)
            {
                if (Device._DriverDevice.DeviceId == DeviceId)
                {
                    ident = Device.DeviceIdent;
                    return ident;
                }
            }

            return ident;
        }

        /// <summary>
        /// Tests each entity's current identity with DeviceIdent.IsMatch. The last match wins, and
        /// the result is null when none matches.
        /// </summary>
        static public DeviceEntity GetDeviceEntity(DeviceIdent DeviceId)
        {
            DeviceEntity CurDevice = null;

            foreach (DeviceEntity Device in _DeviceEntities)
            {
                if (Device.DeviceIdent.IsMatch(DeviceId))
                    CurDevice = Device;
            }

            return CurDevice;
        }



        /// <summary>
        /// Returns the factory's data string for the matching entity's driver id, or null when no
        /// entity matches.
        /// </summary>
        static public string GetData(DeviceIdent deviceId)
        {

            var dev = GetDeviceEntity(deviceId);
            if (dev != null)
            {
                return _IxriLix.GetData(dev.DeviceId);
            }
            return null;
        }      
        #endregion

        #region STATIC INTERNAL Methods

        /// <summary>
        /// The int overloads turn the driver id into a DeviceIdent at creation time, so the id must
        /// belong to a listed entity.
        /// </summary>
        static internal ITask CreateTask(int DeviceId, ITaskType Type)
        {
            return CreateTask(GetDeviceEntity(DeviceId).DeviceIdent, Type);
        }

        static internal ITask CreateTask(DeviceIdent DeviceId, ITaskType Type)
        {
            return CreateTask(DeviceId, Type, null);
        }

        static internal ITask CreateTask(int DeviceId, ITaskType Type, Mem Data)
        {
            return CreateTask(GetDeviceEntity(DeviceId).DeviceIdent, Type, Data);
        }

        static internal ITask CreateTask(DeviceIdent DeviceId, ITaskType Type, Mem Data)
        {
            return CreateTask(DeviceId, Type, Data, null);
        }

        /// <summary>
        /// Every task factory adds its task to _CurrentTasks, so that MessageUpdate and
        /// ProgressUpdate can route replies to it by request id.
        /// </summary>
        static internal ITask CreateTask(DeviceIdent DeviceId, ITaskType Type, Mem Data, string SettingKey)
        {
            Task MyTask = new Task();

            MyTask.CreateTask(DeviceId, Type, Data, SettingKey);

            _CurrentTasks.Add(MyTask);
            return MyTask;
        }

        static internal ITask CreateWriteTask(DeviceIdent DeviceId, Settings Data)
        {
            Task MyTask = new Task();

            MyTask.CreateWriteEepromTask(DeviceId, Data);

            _CurrentTasks.Add(MyTask);
            return MyTask;
        }

        static internal ITask CreateReadTask(int DeviceId, ConfigXmlInfo ConfigInfo)
        {
            return CreateReadTask(GetDeviceEntity(DeviceId).DeviceIdent, ConfigInfo);
        }

        /// <summary>
        /// A null ConfigInfo means the read uses the device's current config.
        /// </summary>
        static internal ITask CreateReadTask(DeviceIdent DeviceId, ConfigXmlInfo ConfigInfo = null)
        {
            Task MyTask = new Task();

            MyTask.CreateReadTask(DeviceId, ConfigInfo);

            _CurrentTasks.Add(MyTask);
            return MyTask;
        }

        /// <summary>
        /// Returns Unknown when no entity matches the identity.
        /// </summary>
        static internal DeviceStatus GetStatus(DeviceIdent DeviceId)
        {
            DeviceEntity Device = GetDeviceEntity(DeviceId);

            if (Device == null)
                return DeviceStatus.Unknown;

            return Device.Status;
        }

        /// <summary>
        /// Ids below 1 return null. Any other id must belong to a listed entity, and the getters
        /// below follow the same rule.
        /// </summary>
        static internal string GetDeviceTypeUserName(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            return GetDeviceEntity(DeviceId).DisplayName;
        }

        static internal string GetSerial(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            return GetDeviceEntity(DeviceId).SerialNumber;
        }

        static internal string GetFirmwareVersion(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            return GetDeviceEntity(DeviceId).FirmwareVersion;
        }

        static internal string GetHardwareVersion(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            return GetDeviceEntity(DeviceId).HardwareVersion;
        }

        static internal string GetMemMapKey(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            return GetDeviceEntity(DeviceId)._ConfigInfo.MemoryMap;
        }

        static internal string GetConfigKey(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            return GetDeviceEntity(DeviceId)._ConfigSrc.ConfigInfo.Key;
        }

        static internal string GetVid(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            // Formats the id as four uppercase hex digits in the invariant culture; for example,
            // 1234 gives "04D2".
            return GetDeviceEntity(DeviceId)._DriverDevice.Vid.ToString("X4", CultureInfo.InvariantCulture);
        }

        static internal string GetPid(int DeviceId)
        {
            if (DeviceId < 1)
                return null;

            return GetDeviceEntity(DeviceId)._DriverDevice.Pid.ToString("X4", CultureInfo.InvariantCulture);
        }
        #endregion

        #region STATIC PRIVATE Methods

        /// <summary>
        /// Routes a factory reply to its task by request id, so the device id in the event must be
        /// listed. A Dfu reply ending Ok or Fail marks the device as in DFU mode. The task leaves
        /// _CurrentTasks only on Ok or Fail, so interim updates such as InBoot or Paused keep it
        /// routable.
        /// </summary>
        static private void MessageUpdate(object sender, DevFactory.EvlaLinUsbDeviceFactory.MessageUpdateEventArgs e)
        {
            Log.Logger.LogEvent(LogEventType.Information, 0, "DeviceEntity>MessageUpdate. MessageId: {0}, Message Type: {1}, DeviceId: {2}, Error: {3}.", e.Dr.GetId, e.Dr.Type, e.DeviceId, e.UpdateType);

            DeviceEntity Device = GetDeviceEntity(e.DeviceId);
            Task CurTask = Device.FindCurrentTask(e.Dr);

            if (CurTask != null)
            {
                if (e.Dr.Type == Entry_Point.RequestTypeEnum.Dfu && (e.UpdateType == MessageUpdateType.Ok || e.UpdateType == MessageUpdateType.Fail))
                {
                    Device._InDfuMode = true;
                }

                //Respond to event
                if (e.UpdateType == MessageUpdateType.Ok)
                    OnMessageUpdate(CurTask);

                CurTask.DataRecieved(e.Dr, e.UpdateType);

                if (e.UpdateType == MessageUpdateType.Ok || e.UpdateType == MessageUpdateType.Fail)
                    _CurrentTasks.Remove(CurTask);
            }
        }

        /// <summary>
        /// For Inserted, the device is identified by manifest key and serial, without the driver
        /// id. An existing entity is reused only if it has the same driver id or its old driver
        /// device is Removed; otherwise a new entity is made, and only that path raises New.
        /// Changed always raises Updated, even when no entity matches. Removed can re-initialise
        /// the entity before raising Updated.
        /// </summary>
        static private void DeviceUpdate(object sender, DevFactory.EvlaLinUsbDeviceFactory.DeviceInfoEventArgs e)
        {
            if (e.Status == DevEvtStatus.Inserted)
            {
                sDeviceInfo DevInfo = _IxriLix.GetDeviceId(e.DeviceId);
                DeviceEntity NewDevice = GetDeviceEntity(new DeviceIdent(ConfigManifestMng.Get().GetDevice(DevInfo.Vid, DevInfo.Pid).Key, DevInfo.HidSerialNumber));
                // A GSC400 reads its serial after Inserted (0 until then): an entity whose
                // controller is still connected under another driver id is another controller.
                if (NewDevice != null && NewDevice.DeviceId != e.DeviceId && NewDevice._DriverDevice.DeviceState != sDeviceInfo.DeviceStateEnum.Removed)
                    NewDevice = null;

                if (NewDevice == null)
                {
                    NewDevice = CreateDeviceEntity(_IxriLix.GetDeviceId(e.DeviceId));

                    if (NewDevice != null)
                        OnDeviceListUpdate(e.DeviceId, DeviceListStatus.New, NewDevice);
                }
                else
                {
                    //Change to latest driver id
                    if (NewDevice.DeviceId != e.DeviceId)
                    {
                        // The stale driver id is dropped from the factory before the entity takes
                        // the new driver info, so lookups by the new id find this entity.
                        // InitDeviceEntity is not re-run on this path.
                        _IxriLix.RemoveDevice(NewDevice.DeviceId);
                        NewDevice._DriverDevice = DevInfo;
                    }
                    else if (NewDevice._InDfuMode == true)
                    {
                        //No need for re-init when coming out of dfu
                        NewDevice._InDfuMode = false;
                        DeviceBuffer.BackFromDfu(NewDevice.DeviceIdent);
                    }
                }
            }
            else if (e.Status == DevEvtStatus.Changed)
            {
                DeviceEntity CurDevice = GetDeviceEntity(e.DeviceId);

                // A GSC400's firmware version arrives after Inserted, with this update: the
                // controller gets its configuration now.
                if (CurDevice != null && CurDevice.Status == DeviceStatus.NoConfig)
                    InitDeviceEntity(CurDevice);

                OnDeviceListUpdate(e.DeviceId, DeviceListStatus.Updated, CurDevice);
            }
            else if (e.Status == DevEvtStatus.Removed)
            {
                DeviceEntity CurDevice = GetDeviceEntity(e.DeviceId);

                if (CurDevice != null)
                {
                    // A Removed event for a device in DFU whose driver state is Ready is treated
                    // as its return from DFU. The entity is re-initialised from the driver's
                    // current firmware version before DeviceBuffer is told.
                    if (CurDevice._InDfuMode == true && CurDevice._DriverDevice.DeviceState == sDeviceInfo.DeviceStateEnum.Ready)
                    {
                        CurDevice._InDfuMode = false;
                        InitDeviceEntity(CurDevice);
                        DeviceBuffer.BackFromDfu(CurDevice.DeviceIdent);
                    }
                    else if (CurDevice._DeviceInfo == null || CurDevice._ConfigSrc == null || CurDevice._Culture == null)
                        InitDeviceEntity(CurDevice);

                    OnDeviceListUpdate(e.DeviceId, DeviceListStatus.Updated, CurDevice);
                }
            }
        }

        /// <summary>
        /// Passes progress to the task with the matching request id. The event's device id must be
        /// listed.
        /// </summary>
        static private void ProgressUpdate(object sender, DevFactory.EvlaLinUsbDeviceFactory.ProgressUpdateEventArgs e)
        {
            DeviceEntity Device = GetDeviceEntity(e.DeviceId);
            Task CurTask = Device.FindCurrentTask(e.Dr);

            if (CurTask != null)
                CurTask.UpdateProgress(e.Progress);
        }

        /// <summary>
        /// Uses the same driver-id scan as GetDeviceEntity(int) but stops at the first match.
        /// </summary>
        static private bool DoesDeviceExist(int DeviceId)
        {
            foreach (DeviceEntity Device in _DeviceEntities)
            {
                if (Device._DriverDevice.DeviceId == DeviceId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each hardware id of each manifest device becomes one search entry, with VID and PID as
        /// four-digit uppercase hex. A device with two ids adds two entries, and a null list gives
        /// an empty search list.
        /// </summary>
        static private List<Entry_Point.DeviceSearchId> GetUsbDevicesToSearchFor(List<DeviceManifestDef> Devices)
        {
            List<Entry_Point.DeviceSearchId> RetVal = new List<Entry_Point.DeviceSearchId>();

            if (Devices != null)
            {
                foreach (DeviceManifestDef ThisDevice in Devices)
                {
                    foreach (HidHwId Id in ThisDevice.HwIds)
                    {
                        Entry_Point.DeviceSearchId NewId = Entry_Point.DeviceSearchId.Create(Id.Vid.ToString("X4", CultureInfo.InvariantCulture), null, Id.Pid.ToString("X4", CultureInfo.InvariantCulture), null);
                        RetVal.Add(NewId);
                    }
                }
            }

            return RetVal;
        }
        #endregion

        #region STATIC PRIVATE Creation Methods

        /// <summary>
        /// Only the HID and FTDI (GSC400) controllers get an entity. Any other driver device is ignored and
        /// never raises a New event.
        /// </summary>
        static private DeviceEntity CreateDeviceEntity(sDeviceInfo DeviceInfoObj)
        {
            if (DeviceInfoObj.DeviceType != sDeviceInfo.DeviceTypeEnum.HID && DeviceInfoObj.DeviceType != sDeviceInfo.DeviceTypeEnum.FTDI_GSC400)
                return null;

            DeviceEntity Device = new DeviceEntity();

            Device._DriverDevice = DeviceInfoObj;

            // Initialisation may leave device info, config or culture null, for example when there
            // is no manifest entry. The entity is still added, and Status then reports NoConfig
            // once the driver is Ready.
            InitDeviceEntity(Device);

            _DeviceEntities.Add(Device);

            return Device;
        }

        /// <summary>
        /// Clears the three derived fields, then reloads them in order: manifest by VID/PID, device
        /// info for the firmware version, matching configs, first config, config source, culture.
        /// It returns early with no manifest (all null), with only fallback device info, or with no
        /// config list. _ConfigInfo is not cleared, so an early return keeps any earlier value.
        /// </summary>
        static private void InitDeviceEntity(DeviceEntity de)
        {
            de._DeviceInfo = null;
            de._ConfigSrc = null;
            de._Culture = null;
            var manifest = ConfigManifestMng.Get().GetDevice(de.VID, de.PID);

            if (manifest == null) return;
            //Get device info xml
            DeviceMng ThisDeviceMng = DeviceMng.Create(manifest.Key);

            //Get version specific device data if we can
            if (de._DriverDevice.HidFirmwareVersion != null)
                de._DeviceInfo = ThisDeviceMng.GetDeviceInfo(de._DriverDevice.HidFirmwareVersion);

            //fallback to latest
            if (de._DeviceInfo == null)
            {
                // When no version-specific info is found, the latest device info is used and the
                // method returns at once. Such a device gets no config or culture and reports
                // NoConfig when ready.
                de._DeviceInfo = ThisDeviceMng.GetDeviceInfo();
                return;
            }

            //Get config info xml
            List<ConfigManifestDef> Configs = ConfigManifestMng.Get().GetConfigs(de._DeviceInfo.Key, de._DeviceInfo.MemoryMapVersion);

       

        
            if (Configs == null)
            {
                return;
            }
          
            // The first config matching the device key and memory-map version is taken.
            de._ConfigInfo = Configs[0].Convert();

            if (de._ConfigInfo != null)
                de._ConfigSrc = ConfigSource.GetConfig(de._ConfigInfo.Key);

            //Get local culture file
            if (de._ConfigSrc != null)
                de._Culture = UiCore.ConfigMng.CultureMng.Get().Factory().GetCulture(de._ConfigInfo.MemoryMap, de._ConfigSrc.GetCultureSrc(UiCore.ConfigMng.CultureMng.Get().Factory().CultureType));
            else
                de._Culture = UiCore.ConfigMng.CultureMng.Get().Factory().GetCulture(manifest.MemoryMapKey);
        }

        #endregion

        #region PRIVATE Properties
        internal int DeviceId
        {
            get { return _DriverDevice.DeviceId; }
        }

        internal DeviceXmlInfo DeviceInfo
        {
            get { return _DeviceInfo; }
        }

        /// <summary>
        /// Uses the culture's user name for the device key when a culture is loaded, and the
        /// driver's device description otherwise.
        /// </summary>
        internal string DisplayName
        {
            get
            {
                string UserName = null;

                if (_Culture != null)
                    UserName = _Culture.GetUserName(_DeviceInfo.Key);
                else
                    UserName = _DriverDevice.DeviceDesc;

                return UserName;
            }
        }


        #region Device Programming Information
        internal string ConfigDisplayName
        {
            get
            {
                if (_Culture == null || _ConfigSrc == null)
                    return null;

                string CultureKey = _ConfigSrc.GetConfigNameCultureKey();
                return _Culture.GetUserName(CultureKey);
            }
        }

        /// <summary>
        /// Prefers the culture name for the config version and falls back to the numeric version.
        /// It returns null when there is no config source.
        /// </summary>
        internal string ConfigVersionName
        {
            get
            {
                string UserName = null;

                if (_Culture != null && _ConfigSrc != null)
                {
                    string CultureKey = _ConfigSrc.GetConfigVersionCultureKey();
                    UserName = _Culture.GetUserName(CultureKey);
                }

                //We need to use actual value if we didn't load the culture value
                if (UserName == null && _ConfigSrc != null)
                    UserName = _ConfigSrc.ConfigInfo.Version.ToString();

                return UserName;
            }
        }

        internal string MemMapName
        {
            get
            {
                if (_Culture == null)
                    return null;

                return _Culture.GetMemMapUserName();
            }
        }

        /// <summary>
        /// For example, versions "1","2","3" with two culture keys, where the first resolves to "A"
        /// and the second has no name, give "A,2,3". Versions beyond the key count keep their
        /// numbers, and extra keys are ignored.
        /// </summary>
        internal string MemMapVersionName
        {
            get
            {
                if (_ConfigSrc == null)
                    return null;

                string[] retVal = FwVersion.Create(_ConfigSrc.ConfigInfo.MemMapVersions).ToArray();
                List<string> CultureKeys = _ConfigSrc.GetMemMapVersionCultureKeys();

                ///if culture keys are not specified keep the numerical values, 
                ///overwrite any versions with english alternatives where they are specified and differ between memmap versions
                if (CultureKeys.Count > 0 && _Culture != null)
                {
                    for (int i = 0; i < retVal.Length; i++)
                    {
                        if (i == CultureKeys.Count)
                            break;

                        string UserName = _Culture.GetUserName(CultureKeys[i]);

                        retVal[i] = UserName ?? retVal[i];
                    }
                }

                return string.Join(",", retVal);
            }
        }
        #endregion

        /// <summary>
        /// The DFU flag overrides the driver state. Ready needs a config source plus either a
        /// loaded culture or a culture source for the "CultureSelection" app setting; otherwise the
        /// status is NoConfig, which DeviceUpdate's Changed path uses to retry initialisation.
        /// </summary>
        internal DeviceStatus Status
        {
            get
            {
                if (_InDfuMode == true)
                    return DeviceStatus.InDfuMode;

                switch (_DriverDevice.DeviceState)
                {
                    case sDeviceInfo.DeviceStateEnum.Removed:
                        return DeviceStatus.Removed;
                    case sDeviceInfo.DeviceStateEnum.DriverNotInstalled:
                        return DeviceStatus.NoDriver;
                    case sDeviceInfo.DeviceStateEnum.FailedInstall:
                    case sDeviceInfo.DeviceStateEnum.NoDevicePath:
                    case sDeviceInfo.DeviceStateEnum.FtdiDriverNotWorking:
                    case sDeviceInfo.DeviceStateEnum.NeedsReinstall:
                    case sDeviceInfo.DeviceStateEnum.FileOpenFail:
                    case sDeviceInfo.DeviceStateEnum.DriverInstalling:
                    case sDeviceInfo.DeviceStateEnum.NotInit:
                        return DeviceStatus.DriverProblem;
                    case sDeviceInfo.DeviceStateEnum.PossibleFTDI:
                        return DeviceStatus.DeviceProblem;
                    case sDeviceInfo.DeviceStateEnum.NoComms:
                        return DeviceStatus.NoComms;
                    case sDeviceInfo.DeviceStateEnum.Ready:
                        if (_ConfigSrc == null || (_Culture == null && _ConfigSrc.GetCultureSrc(Configurator.GetCommonAppSettingKeyValue("CultureSelection")) == null))
                            return DeviceStatus.NoConfig;
                        else
                            return DeviceStatus.Ready;
                    default:
                        return DeviceStatus.Unknown;
                }
            }
        }

        internal string SerialNumber
        {
            get { return _DriverDevice.DeviceSerialNumber; }
        }

        internal string HardwareVersion
        {
            get { return _DriverDevice.DeviceHardwareVersion; }
        }

        public string FirmwareVersion
        {
            // Prefers the firmware version reported by the device and falls back to the HID
            // firmware version. FirmwareFwVersion below makes the same choice.
            get { return _DriverDevice.DeviceFirmwareVersion != null ? _DriverDevice.DeviceFirmwareVersion.ToString() : _DriverDevice.HidFirmwareVersion.ToString(); }
        }

        public FwVersion FirmwareFwVersion
        {
            get { return _DriverDevice.DeviceFirmwareVersion != null ? _DriverDevice.DeviceFirmwareVersion : _DriverDevice.HidFirmwareVersion; }
        }

        public int VID
        {
            get { return _DriverDevice.Vid; }
        }

        public int PID
        {
            get { return _DriverDevice.Pid; }
        }

        #endregion

        #region PRIVATE Methods

        /// <summary>
        /// The rank is parsed as a 16-bit integer in the invariant culture. For example, a
        /// compatible source config with rank "15" returns the source key, while rank "45" returns
        /// the device's current key. A rank that isn't numeric makes Convert throw.
        /// </summary>
        public string ChooseConfig(ConfigXmlInfo SourceConfig)
        {
            //Use current if config wasn't defined
            if (SourceConfig == null)
            {
                return _ConfigSrc.ConfigInfo.Key;
            }

            //Use the source config if the version is compotible and its best suited (matches exactly considering device and config)
            if (SourceConfig.SupportsMemMapVersion(_ConfigInfo.MemMapVersions) == true)
            {
                //Standard (its C/C++ free:) fw rank is defined 1-99, anything under 20 will be assumed correct device and config version      Bootloader firmware needs 1-9
                if (Convert.ToInt16(SourceConfig.Rank, new CultureInfo("")) < 20)
                    return SourceConfig.Key;
                else
                    return _ConfigSrc.ConfigInfo.Key;
            }
            else
            {
                return _ConfigSrc.ConfigInfo.Key;
            }
        }

        /// <summary>
        /// The _IsDisposed guard makes a second call do nothing. The driver id is captured first,
        /// then the device is removed from the factory and the list, and Removed is raised with a
        /// null entity.
        /// </summary>
        internal void Close()
        {
            if (_IsDisposed == true) 
                return;

            int oldDeviceId = this.DeviceId;

            _IxriLix.RemoveDevice(DeviceId);
            _ConfigSrc = null;
            _DeviceEntities.Remove(this);

            _IsDisposed = true;

            OnDeviceListUpdate(oldDeviceId, DeviceListStatus.Removed, null);
        }

        /// <summary>
        /// Searches the shared task list of all devices by request id and returns null when no task
        /// matches.
        /// </summary>
        private Task FindCurrentTask(Entry_Point.DataRequest dr)
        {
            foreach (Task item in _CurrentTasks)
            {
                if (item.Request.GetId == dr.GetId)
                    return item;
            }

            return null;
        }


        #endregion

        /// <summary>
        /// The sender is the class name string passed by OnDeviceListUpdate.
        /// </summary>
        internal delegate void DeviceListUpdateHandler(string sender, DeviceListUpdateEventArgs e);
    }
}
