using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using IxriLix.Device;
using IxriLix.Device.Dfu;
using IxriLix.Device.FtdiUsb;
using IxriLix.Main.Entry_Point;
using IxriLix.Main.Logging;
using IxriLix.Support;
using ZalnoRix.Device.Dfu;
using ZenteVel.DataMon;
using ZenteVel.Dfu;
using ZenteVel.DFU;
using ZenteVel.Logging;

namespace IxriLix.Device_Factory
{
    /// <summary>
    /// Finds the controllers that match the search ids (EvlaLin HID controllers and GSC400s behind
    /// an FTDI D2XX driver), creates a device for each and watches them arrive and leave by polling
    /// their device paths. What the devices report comes out of the three events, raised on the
    /// synchronisation context the factory was created on, if it had one. It also finds the
    /// controllers in their DFU bootloader and hands out their programmer.
    /// </summary>
    public class EvlaLinUsbDeviceFactory : IDeviceHasUpdate, IDfuProgrammerFactory
    {
        #region Nested types
        public delegate void DeviceInfoEventHandler(object sender, DeviceInfoEventArgs e);
        public delegate void MessageUpdateHandler(object sender, MessageUpdateEventArgs e);
        public delegate void ProgressUpdateHandler(object sender, ProgressUpdateEventArgs e);

        public class DeviceInfoEventArgs : EventArgs
        {
            public DeviceInfoEventArgs(int DeviceId, DevEvtStatus Status)
            {
                this.DeviceId = DeviceId;
                this.Status = Status;
            }

            public int DeviceId { get; private set; }
            public DevEvtStatus Status { get; private set; }
        }

        public class MessageUpdateEventArgs : EventArgs
        {
            public MessageUpdateEventArgs(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
            {
                this.DeviceId = DeviceId;
                this.Dr = Dr;
                this.UpdateType = UpdateType;
            }

            public int DeviceId { get; private set; }
            public DataRequest Dr { get; private set; }
            public MessageUpdateType UpdateType { get; private set; }
        }

        public class ProgressUpdateEventArgs : EventArgs
        {
            public ProgressUpdateEventArgs(int DeviceId, DataRequest Dr, int Progress)
            {
                this.DeviceId = DeviceId;
                this.Dr = Dr;
                this.Progress = Progress;
            }

            public int DeviceId { get; private set; }
            public DataRequest Dr { get; private set; }
            public int Progress { get; private set; }
        }
        #endregion

        /// <summary>
        /// Milliseconds between two looks at the device paths present.
        /// </summary>
        private const int POLL_INTERVAL_MS = 250;
        /// <summary>
        /// bcdDFUVersion of a DfuSe bootloader, the only kind that takes the erase and address
        /// pointer commands DfuEraseDownloadUpload sends.
        /// </summary>
        private const ushort DFUSE_VERSION = 0x011A;

        private readonly List<DeviceSearchId> _SearchIds;
        /// <summary>
        /// The same vendors with any product id: a bootloader enumerates under its own PID, but
        /// under the controller's VID (a firmware file is checked against the controller's VID).
        /// </summary>
        private readonly List<DeviceSearchId> _DfuSearchIds;
        private readonly SynchronizationContext _Context;
        /// <summary>
        /// Guards the device list and the known paths; taken for a whole poll, RemoveDevice and
        /// Terminate, so a device is never terminated while it is told of an arrival.
        /// </summary>
        private readonly object _Lock = new object();
        private readonly List<UsbDevice> _Devices = new List<UsbDevice>();
        /// <summary>
        /// The paths seen at the last poll. A device removed with RemoveDevice keeps its path here,
        /// so it comes back only when it is plugged in again.
        /// </summary>
        private HashSet<string> _KnownPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Discovery paths whose driver was found missing; they are logged once and skipped.
        /// </summary>
        private readonly HashSet<string> _MissingDrivers = new HashSet<string>();
        private int _NextDeviceId = 1;
        private Thread _PollThread;
        private readonly ManualResetEvent _Stop = new ManualResetEvent(false);

        public event DeviceInfoEventHandler DeviceInfoUpdateEvent;
        public event MessageUpdateHandler MessageUpdateEvent;
        public event ProgressUpdateHandler ProgressUpdateEvent;

        public EvlaLinUsbDeviceFactory(List<DeviceSearchId> SearchIds)
        {
            _SearchIds = SearchIds.Where(i => i != null).ToList();
            _DfuSearchIds = _SearchIds.Select(i => i.GetVid.ToUpperInvariant()).Distinct().Select(v => DeviceSearchId.Create(v, null)).ToList();
            _Context = SynchronizationContext.Current;
        }

        #region Start and stop
        /// <summary>
        /// Reports the controllers present now as inserted, then watches for arrivals and
        /// removals until Terminate.
        /// </summary>
        public void Start()
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinUsbDeviceFactory>Start: searching for {0}.", string.Join("; ", _SearchIds));
            _Stop.Reset();
            Poll();
            _PollThread = new Thread(PollLoop);
            _PollThread.IsBackground = true;
            _PollThread.Name = "EvlaLinUsbDeviceFactory_Poll";
            _PollThread.Start();
        }

        public void Terminate()
        {
            RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinUsbDeviceFactory>Terminate: Started.");
            _Stop.Set();
            if (_PollThread != null && _PollThread != Thread.CurrentThread) _PollThread.Join();
            _PollThread = null;
            lock (_Lock)
            {
                foreach (var Dev in _Devices) Dev.Terminate();
                _Devices.Clear();
                _KnownPaths.Clear();
            }
        }

        private void PollLoop()
        {
            while (!_Stop.WaitOne(POLL_INTERVAL_MS))
            {
                Poll();
            }
        }

        /// <summary>
        /// Compares the paths present with those of the last poll: a path gone is a removal for
        /// the device owning it; a new path is told to the device that owns it already, or gets a
        /// new device.
        /// </summary>
        private void Poll()
        {
            var Found = new List<sDeviceInfo>();
            FindOnPath(Found, "HID", FindHidDevices);
            FindOnPath(Found, "FTDI D2XX", FindFtdiDevices);
            var Present = new HashSet<string>(Found.Select(i => i.DevicePath), StringComparer.OrdinalIgnoreCase);

            lock (_Lock)
            {
                if (_Stop.WaitOne(0)) return;
                foreach (var Path in _KnownPaths.Where(p => !Present.Contains(p)))
                {
                    var Owner = FindOwner(Path);
                    if (Owner == null) continue;
                    RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinUsbDeviceFactory>Poll: device {0} removed.", Owner.DeviceId);
                    Owner.UsbRemoved();
                }
                foreach (var Info in Found.Where(i => !_KnownPaths.Contains(i.DevicePath)))
                {
                    var Owner = FindOwner(Info.DevicePath);
                    if (Owner != null)
                    {
                        RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinUsbDeviceFactory>Poll: device {0} back.", Owner.DeviceId);
                        // Back after its removal (as from DFU mode): added again under its own id.
                        Owner.UsbAdded();
                        continue;
                    }
                    Info.DeviceId = _NextDeviceId++;
                    UsbDevice NewDevice;
                    if (Info.DeviceType == sDeviceInfo.DeviceTypeEnum.HID) NewDevice = new EvlaLinHidDevice(Info, this);
                    else NewDevice = new GSC400FtdiUsbDevice(Info, this);
                    _Devices.Add(NewDevice);
                    RcDLog.Logger.LogEvent(LogEventType.Information, "EvlaLinUsbDeviceFactory>Poll: device {0} added, {1} VID {2:X4} PID {3:X4}.", Info.DeviceId, Info.DeviceType, Info.Vid, Info.Pid);
                    NewDevice.UsbAdded();
                }
                _KnownPaths = Present;
            }
        }

        private UsbDevice FindOwner(string Path)
        {
            return _Devices.FirstOrDefault(d => d.IsDevicePathOwner(Path));
        }
        #endregion

        #region Discovery
        /// <summary>
        /// Runs one discovery path. A missing driver DLL (or a missing entry in it) is logged once
        /// and the path skipped from then on, so the other paths still run.
        /// </summary>
        private List<sDeviceInfo> FindOnPath(List<sDeviceInfo> Found, string PathName, Func<List<sDeviceInfo>> Find)
        {
            lock (_MissingDrivers)
            {
                if (_MissingDrivers.Contains(PathName)) return Found;
            }
            try
            {
                Found.AddRange(Find());
            }
            catch (TypeLoadException Ex)
            {
                lock (_MissingDrivers) _MissingDrivers.Add(PathName);
                RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinUsbDeviceFactory>FindOnPath: {0} driver missing, skipped: {1}", PathName, Ex.Message);
            }
            return Found;
        }

        /// <summary>
        /// Devices of the setup class that match the ids, with their install state, filtered on
        /// the descriptions the ids require, each given the path of the interface class it has.
        /// </summary>
        private static List<sDeviceInfo> FindOnInterface(List<DeviceSearchId> Ids, Guid SetupClass, Guid Interface, sDeviceInfo.DeviceTypeEnum Type)
        {
            var List = new List<sDeviceInfo>();
            DeviceInfo.GetUsbDeviceInfo(List, Ids, SetupClass);
            foreach (var Info in List)
            {
                var Id = Ids.FirstOrDefault(i => DeviceSearchId.Contains(new List<DeviceSearchId> { i }, Info.DeviceInstanceId));
                Info.RequriedMfgDesc = Id.GetMfgDesc;
                Info.RequiredDeviceDesc = Id.GetDeviceDesc;
            }
            sDeviceInfo.SetInstallState(List);
            sDeviceInfo.FilterByRequiredDescriptions(List);
            DeviceInfo.AddDevicePath(List, Ids, Interface);
            return List.Where(i => i.DevicePath != null && i.DeviceType == Type).ToList();
        }

        private List<sDeviceInfo> FindHidDevices()
        {
            return FindOnInterface(_SearchIds, DeviceSetupGuids.Hid, DeviceInterfaceGuids.Hid, sDeviceInfo.DeviceTypeEnum.HID);
        }

        /// <summary>
        /// The D2XX driver is asked for its serial numbers, which the GSC400 buffer opens by.
        /// </summary>
        private List<sDeviceInfo> FindFtdiDevices()
        {
            var List = FindOnInterface(_SearchIds, DeviceSetupGuids.Usb, DeviceInterfaceGuids.FtdiD2xx, sDeviceInfo.DeviceTypeEnum.FTDI_GSC400);
            if (List.Count > 0) FtdiD2xxQuery.Info(List);
            return List;
        }

        private List<sDeviceInfo> FindDfuDevices()
        {
            return FindOnPath(new List<sDeviceInfo>(), "DFU", () => FindOnInterface(_DfuSearchIds, DeviceSetupGuids.Usb, DeviceInterfaceGuids.DFU, sDeviceInfo.DeviceTypeEnum.DFU));
        }
        #endregion

        #region Requests
        /// <summary>
        /// Queues the request on the device named by Dr.Device. True means it was not sent: no
        /// such device.
        /// </summary>
        public bool SendMessage(DataRequest Dr, CancellationToken CancelToken)
        {
            UsbDevice Dev = Find(Dr.Device);
            if (Dev == null)
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinUsbDeviceFactory>SendMessage: no device {0}.", Dr.Device);
                return true;
            }
            var Hid = Dev as EvlaLinHidDevice;
            if (Hid != null) Hid.SendMsg(Dr, CancelToken);
            else ((GSC400FtdiUsbDevice)Dev).SendMsg(Dr, CancelToken);
            return false;
        }

        /// <summary>
        /// The live data of a device as text; null for a device that sends none or is unknown.
        /// </summary>
        public string GetData(int DeviceId)
        {
            var Source = Find(DeviceId) as IDataMonSource;
            return Source == null ? null : Source.GetViewAsString();
        }

        public sDeviceInfo GetDeviceId(int DeviceId)
        {
            UsbDevice Dev = Find(DeviceId);
            return Dev == null ? null : Dev.DeviceInfo;
        }

        /// <summary>
        /// Closes the device and forgets it; it is reported again only once plugged in again.
        /// </summary>
        public void RemoveDevice(int DeviceId)
        {
            lock (_Lock)
            {
                UsbDevice Dev = Find(DeviceId);
                if (Dev == null) return;
                _Devices.Remove(Dev);
                Dev.Terminate();
            }
        }

        private UsbDevice Find(int DeviceId)
        {
            lock (_Lock) return _Devices.FirstOrDefault(d => d.DeviceId == DeviceId);
        }
        #endregion

        #region IDeviceHasUpdate
        public void MessageUpdate(int DeviceId, DataRequest Dr, MessageUpdateType UpdateType)
        {
            var e = new MessageUpdateEventArgs(DeviceId, Dr, UpdateType);
            Raise(() => MessageUpdateEvent?.Invoke(this, e));
        }

        public void ProgressUpdate(int DeviceId, DataRequest Dr, int Progress)
        {
            var e = new ProgressUpdateEventArgs(DeviceId, Dr, Progress);
            Raise(() => ProgressUpdateEvent?.Invoke(this, e));
        }

        public void DeviceInfoUpdate(int DeviceId, DevEvtStatus Status)
        {
            var e = new DeviceInfoEventArgs(DeviceId, Status);
            Raise(() => DeviceInfoUpdateEvent?.Invoke(this, e));
        }

        private void Raise(Action RaiseEvent)
        {
            if (_Context != null) _Context.Post(o => RaiseEvent(), null);
            else RaiseEvent();
        }
        #endregion

        #region DFU
        public int GetNumOfDevicesInDfuMode()
        {
            return FindDfuDevices().Count;
        }

        /// <summary>
        /// True when the DFU driver opens the one device in DFU mode and reads its DFU descriptor
        /// and memory map.
        /// </summary>
        public bool IsDfuDeviceValid()
        {
            var Dfu = FindDfuDevices();
            if (Dfu.Count != 1) return false;
            SafeDfuHandle Handle;
            int? MaxBlockSize;
            List<MappingSector> Sectors;
            if (!OpenDfuDevice(Dfu[0].DevicePath, out Handle, out MaxBlockSize, out Sectors)) return false;
            Handle.Dispose();
            return true;
        }

        /// <summary>
        /// Sends the DfuSe leave request (a download without data, then GETSTATUS) to every device
        /// in DFU mode, which then starts its firmware at the address pointer; false when no device
        /// took it.
        /// </summary>
        public bool LeaveDfuMode()
        {
            bool Left = false;
            foreach (var Dfu in FindDfuDevices())
            {
                try
                {
                    SafeDfuHandle Handle;
                    if (DfuInterop.STDFU_Open(Dfu.DevicePath, out Handle) != (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError)
                    {
                        continue;
                    }
                    DfuInterop.DFU_Status Status;
                    Left |= DfuInterop.STDFU_Dnload(ref Handle, new byte[0], 0, 0) == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError
                        && DfuInterop.STDFU_GetStatus(ref Handle, out Status) == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError;
                    Handle.Dispose();
                }
                catch (TypeLoadException Ex)
                {
                    RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinUsbDeviceFactory>LeaveDfuMode: DFU driver missing: {0}", Ex.Message);
                }
            }
            return Left;
        }

        /// <summary>
        /// The programmer of the first device in DFU mode, or one that reports DeviceNotAvailable
        /// when there is no such device or it cannot be opened.
        /// </summary>
        public IDfuProgramTask LoadFirmware(DfuFile FirmwareFile, TaskStatusAndControl ProgressAndCancelation)
        {
            var Dfu = FindDfuDevices();
            SafeDfuHandle Handle;
            int? MaxBlockSize;
            List<MappingSector> Sectors;
            if (Dfu.Count == 0 || !OpenDfuDevice(Dfu[0].DevicePath, out Handle, out MaxBlockSize, out Sectors))
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinUsbDeviceFactory>LoadFirmware: no DFU device available.");
                return new DfuProgrammerNotAvailable();
            }
            return new DfuEraseDownloadUpload(Handle, FirmwareFile, Sectors, MaxBlockSize, ProgressAndCancelation);
        }

        /// <summary>
        /// Opens a device in DFU mode and reads its transfer size (null when the bootloader is not
        /// DfuSe) and, for DfuSe, the sector map of its first alternate setting.
        /// </summary>
        private bool OpenDfuDevice(string DevicePath, out SafeDfuHandle Handle, out int? MaxBlockSize, out List<MappingSector> Sectors)
        {
            MaxBlockSize = null;
            Sectors = new List<MappingSector>();
            Handle = null;
            try
            {
                if (DfuInterop.STDFU_Open(DevicePath, out Handle) != (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError)
                {
                    RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinUsbDeviceFactory>OpenDfuDevice: cannot open {0}.", DevicePath);
                    return false;
                }
                uint InterfaceNum = 0, NumOfAlternates = 0;
                var Dfu = new DfuInterop.DFU_FUNCTIONAL_DESCRIPTOR();
                var Intf = new DfuInterop.USB_INTERFACE_DESCRIPTOR();
                var Map = new StringBuilder(256);
                bool Read = DfuInterop.STDFU_GetDFUDescriptor(ref Handle, ref InterfaceNum, ref NumOfAlternates, ref Dfu) == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError;
                if (Read && Dfu.bcdDFUVersion == DFUSE_VERSION)
                {
                    MaxBlockSize = Dfu.wTransferSize;
                    Read = DfuInterop.STDFU_GetInterfaceDescriptor(ref Handle, 0, InterfaceNum, 0, ref Intf, 9) == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError
                        && DfuInterop.STDFU_GetStringDescriptor(ref Handle, Intf.iInterface, Map, (uint)Map.Capacity) == (uint)DfuInterop.EFirmwareUpgradeError.UpgradeErrorNoError
                        && ParseSectorMap(Map.ToString(), Sectors);
                }
                if (!Read)
                {
                    RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinUsbDeviceFactory>OpenDfuDevice: cannot read the descriptors of {0}.", DevicePath);
                    Handle.Dispose();
                }
                return Read;
            }
            catch (TypeLoadException Ex)
            {
                RcDLog.Logger.LogEvent(LogEventType.Error, "EvlaLinUsbDeviceFactory>OpenDfuDevice: DFU driver missing: {0}", Ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads a DfuSe memory map such as "@Internal Flash /0x08000000/04*016Kg,01*064Kg": a
        /// name, then for each region its start address and groups of count * size, the size
        /// with its unit (blank, K or M) followed by the sector type letter.
        /// </summary>
        private static bool ParseSectorMap(string Map, List<MappingSector> Sectors)
        {
            string[] Parts = Map.Split('/');
            if (Parts.Length < 3 || !Parts[0].StartsWith("@", StringComparison.Ordinal)) return false;
            string Name = Parts[0].Substring(1).Trim();
            for (int p = 1; p + 1 < Parts.Length; p += 2)
            {
                uint Address;
                string Start = Parts[p].Trim();
                if (!Start.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                    || !uint.TryParse(Start.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out Address)) return false;
                foreach (string Group in Parts[p + 1].Split(','))
                {
                    string[] CountSize = Group.Trim().Split('*');
                    uint Count, Size;
                    if (CountSize.Length != 2 || CountSize[1].Length < 2) return false;
                    string SizeText = CountSize[1].Substring(0, CountSize[1].Length - 1);
                    uint Unit = 1;
                    if (SizeText.EndsWith("K", StringComparison.Ordinal)) Unit = 1024;
                    else if (SizeText.EndsWith("M", StringComparison.Ordinal)) Unit = 1024 * 1024;
                    SizeText = SizeText.TrimEnd('K', 'M', ' ');
                    if (!uint.TryParse(CountSize[0], NumberStyles.None, CultureInfo.InvariantCulture, out Count)
                        || !uint.TryParse(SizeText, NumberStyles.None, CultureInfo.InvariantCulture, out Size)) return false;
                    for (uint i = 0; i < Count; i++)
                    {
                        Sectors.Add(new MappingSector { Name = Name, dwSectorIndex = (uint)Sectors.Count, dwStartAddress = Address, dwSectorSize = Size * Unit });
                        Address += Size * Unit;
                    }
                }
            }
            return Sectors.Count > 0;
        }
        #endregion
    }
}
