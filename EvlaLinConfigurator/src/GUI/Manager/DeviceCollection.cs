/*
 * Keeps DeviceView wrappers for the DeviceEntity objects that pass a DeviceCollectionFilter, and
 * answers queries about which views are checked, ready or share a memory map. The constructor
 * subscribes to the static DeviceEntity.DeviceListUpdate event, so entities reported later as New
 * also get a view. A view that reports Removed is unsubscribed and dropped from the list. Each
 * view's Update and Checked events are re-raised through this collection's own Update and Checked
 * events, which the device menu listens to. The DeviceSelAllowed state is pushed to views at
 * construction, on every change, and to each view added later. Dispose detaches from the static
 * event, clears subscribers and disposes every view, and runs only once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ZenteVel.Devices;
using ZenteVel.Logging;
using EvlaLinConfigurator.Main.Entity;


namespace EvlaLinConfigurator.GUI.Manager
{
    public class DeviceCollection : IDisposable
    {
        /// <summary>
        /// Holds only views built by CreateDeviceView, that is, entities the filter accepted;
        /// entries leave only through deviceView_Update or Dispose.
        /// </summary>
        List<DeviceView> _DeviceViewList;
        /// <summary>
        /// Kept so that entities announced after construction are tested against the same filter as
        /// the initial list.
        /// </summary>
        DeviceCollectionFilter _Filter;
        /// <summary>
        /// Set at the end of Dispose so that a second Dispose call returns at once.
        /// </summary>
        bool _IsDisposed = false;

        // Event that is fired when one of the device check boxes was updated.
        public event EventHandler Checked;
        /// <summary>
        /// Raised with the view whose checkbox changed as sender.
        /// </summary>
        void OnDeviceCheckedUpdate(DeviceView view)
        {
            if (Checked != null)
                Checked(view, EventArgs.Empty);
        }

        // Event that is fired when there is a device view updated in the device list view model
        public event DeviceView.DeviceViewUpdateHandler Update;
        /// <summary>
        /// Forwards a view's own update arguments unchanged.
        /// </summary>
        void OnDeviceViewUpdate(DeviceView View, DeviceView.DeviceViewUpdateEventArgs e)
        {
            if (Update != null)
                Update(View, e);
        }
        /// <summary>
        /// Builds the arguments from an id and a status; used when this collection itself adds a
        /// view.
        /// </summary>
        void OnDeviceViewUpdate(DeviceView View, int DeviceId, DeviceView.DeviceViewStatus Status)
        {
            DeviceView.DeviceViewUpdateEventArgs e = new DeviceView.DeviceViewUpdateEventArgs(DeviceId, Status);
            if (Update != null)
                Update(View, e);
        }


        /// <summary>
        /// Delegates with a newly constructed DeviceCollectionFilter; which devices that admits is
        /// decided by DeviceCollectionFilter.
        /// </summary>
        public DeviceCollection(List<DeviceEntity> Devices) : this(Devices, new DeviceCollectionFilter()) { }

        public DeviceCollection(List<DeviceEntity> Devices, DeviceCollectionFilter Filter)
        {
            _DeviceViewList = new List<DeviceView>();
            // The static event holds a reference to this instance until Dispose removes the
            // handler.
            DeviceEntity.DeviceListUpdate += sDeviceListChanged;
            _Filter = Filter;
            CreateDeviceViewList(Devices, _Filter);
            // The field initializer has already run, so the views built here all receive Ready.
            foreach (DeviceView view in _DeviceViewList)
            {
                view.DeviceSelAllowed = _DeviceSelAllowed;
            }
        }

        /// <summary>
        /// Combined with bitwise OR elsewhere, e.g. Ready | NoConfig for firmware and memory dump.
        /// </summary>
        DeviceSelectionStates _DeviceSelAllowed = DeviceSelectionStates.Ready;
        public DeviceSelectionStates DeviceSelAllowed
        {

            get
            {
                return _DeviceSelAllowed;
            }
            set
            {
                // Views are touched only on a real change, so the repeated assignments made while
                // the submenu content is read do nothing when the value is the same.
                if (_DeviceSelAllowed != value)
                {
                    _DeviceSelAllowed = value;
                    foreach (DeviceView view in _DeviceViewList)
                    {
                        view.DeviceSelAllowed = _DeviceSelAllowed;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and removals.
        /// </summary>
        public List<DeviceView> GetDeviceViewList()
        {
            return _DeviceViewList;
        }

        /// <summary>
        /// Counts views whose checkbox is visible, whether or not it is checked.
        /// </summary>
        public int GetNumOfReadyDevices()
        {
            int count = 0;
            foreach (DeviceView view in _DeviceViewList)
            {
                if (view.CheckboxVisibility == Visibility.Visible)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Selects entities whose view shows green; returns a new list that is empty when none
        /// match.
        /// </summary>
        public List<DeviceEntity> GetInfoOnReadyDevices()
        {
            List<DeviceEntity> newDev = new List<DeviceEntity>();
            foreach (DeviceView view in _DeviceViewList)
            {
                if (view.ShowGreen == Visibility.Visible)
                    newDev.Add(view.DriverObj);
            }
            return newDev;
        }

        /// <summary>
        /// A checked box that is hidden is not counted, e.g. three checked views with one hidden
        /// give 2.
        /// </summary>
        public int GetNumOfCheckedDevices()
        {
            int count = 0;
            foreach (DeviceView view in _DeviceViewList)
            {
                if (view.CheckBoxChecked == true && view.CheckboxVisibility == Visibility.Visible)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Returns null rather than an empty list when nothing qualifies; the capacity of 1 is only
        /// a starting size.
        /// </summary>
        public List<int> GetCheckedDevices()
        {
            List<int> DeviceIds = new List<int>(1);
            foreach (DeviceView view in _DeviceViewList)
            {
                if (view.CheckBoxChecked == true && view.CheckboxVisibility == Visibility.Visible)
                    DeviceIds.Add(view.DriverObj.DeviceId);
            }
            if (DeviceIds.Count > 0)
                return DeviceIds;
            return null;
        } 

        /// <summary>
        /// Same checked-and-visible rule as GetCheckedDevices, returning idents; callers such as
        /// the data logging command test for null.
        /// </summary>
        public List<DeviceIdent> GetCheckedDeviceIdents()
        {
            List<DeviceIdent> DeviceIds = new List<DeviceIdent>(1);
            foreach (DeviceView view in _DeviceViewList)
            {
                if (view.CheckBoxChecked == true && view.CheckboxVisibility == Visibility.Visible)
                    DeviceIds.Add(view.DriverObj.DeviceIdent);
            }
            if (DeviceIds.Count > 0)
                return DeviceIds;
            return null;
        }

        /// <summary>
        /// Collects the ident of every view with no check or visibility test; the result is never
        /// null and is empty for an empty list.
        /// </summary>
        public List<DeviceIdent> GetReadyDevices()
        {
            List<DeviceIdent> DeviceIds = new List<DeviceIdent>(1);
            foreach (DeviceView view in _DeviceViewList)
            {
                DeviceIds.Add(view.DriverObj.DeviceIdent);
            }
            return DeviceIds;
        }

        /// <summary>
        /// Null when no live view has this id; otherwise, e.g., display name "X" and serial "123"
        /// give "X - 123".
        /// </summary>
        public string GetDeviceSimpleDisplayString(int DeviceId)
        {
            DeviceView v = GetDeviceView(DeviceId);
            if (v == null)
                return null;
            return v.DriverObj.DisplayName + " - " + v.DriverObj.SerialNumber;
        }

        /// <summary>
        /// Only the checked state is tested here, not checkbox visibility; with nothing checked the
        /// loop never returns false, so the result is true.
        /// </summary>
        public bool AllSelectedDevicesCanView()
        {
            foreach (DeviceView v in _DeviceViewList)
            {
                if (v.CheckBoxChecked == false)
                    continue;
                if (DeviceBuffer.HasConfig(v.DriverObj.DeviceIdent) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Only views that are currently checked are assigned, so unchecked views receive no setter
        /// call.
        /// </summary>
        internal void UncheckAllDevices()
        {
            foreach (DeviceView v in _DeviceViewList)
            {
                if (v.CheckBoxChecked)
                    v.CheckBoxChecked = false;
            }
        }

        /// <summary>
        /// Yields the shared memory map key of the checked devices; it is null when none are
        /// checked, when a checked device has no device info, or when any two differ, e.g. two
        /// devices on map A give A, but A and B give null.
        /// </summary>
        public string GetSelectedMemMapKey()
        {
            List<int> SelDevIds = GetCheckedDevices();
            if (SelDevIds == null)
                return null;
            string Key = null;
            foreach (int Id in SelDevIds)
            {
                // GetDeviceView skips disposed views, so a checked view that was disposed makes
                // this method return null.
                DeviceView DevView = GetDeviceView(Id);
                if (DevView == null || DevView.DriverObj.DeviceInfo == null)
                    return null;
                if (Key == null)
                {
                    Key = DevView.DriverObj.DeviceInfo.MemoryMap;
                    continue;
                }
                if (Key != DevView.DriverObj.DeviceInfo.MemoryMap)
                    return null;
            }
            return Key;
        }

        /// <summary>
        /// A null list leaves the collection empty, but the static subscription is still in place.
        /// </summary>
        void CreateDeviceViewList(List<DeviceEntity> DeviceEntities, DeviceCollectionFilter Filter)
        {
            if (DeviceEntities == null)
                return;
            foreach (var DeviceEnt in DeviceEntities)
                CreateDeviceView(DeviceEnt, Filter);
        }

        DeviceView CreateDeviceView(DeviceEntity DeviceEntity, DeviceCollectionFilter Filter)
        {
            // An entity with device info passes when the filter accepts its key; one without info
            // passes only when the filter is empty. E.g. no info with a non-empty filter gives no
            // view.
            if ((DeviceEntity.DeviceInfo != null && Filter.DoesMeetDevice(DeviceEntity.DeviceInfo.Key)) || 
                (DeviceEntity.DeviceInfo == null && Filter.IsEmpty()))
            {
                DeviceView view = new DeviceView(DeviceEntity);
                _DeviceViewList.Add(view);
                // These handlers are removed again when the view reports Removed.
                view.Update += deviceView_Update;
                view.Checked += deviceView_Checked;
                return view;
            }
            // Null marks a rejected entity; sDeviceListChanged checks for it before raising Added.
            return null;
        }

        /// <summary>
        /// Linear search where the first match wins; disposed views are logged as errors and
        /// skipped instead of being matched.
        /// </summary>
        DeviceView GetDeviceView(int DeviceId)
        {
            foreach (DeviceView v in _DeviceViewList)
            {
                if (v.IsDisposed)
                {
                    Log.Logger.LogEvent(ZenteVel.Logging.LogEventType.Error, 0, "DeviceCollection>GetDeviceView. DeviceView {0} is disposed.", v.ToString());
                    continue;
                }
                if (v.DriverObj.DeviceId == DeviceId)
                    return v;
            }
            return null;
        }

        #region events

        /// <summary>
        /// Updated is ignored and New builds a view through the filter; any other status is ignored
        /// here, and removal reaches the list through the view's own Update event.
        /// </summary>
        void sDeviceListChanged(string sender, DeviceEntity.DeviceListUpdateEventArgs e)
        {
            if (e.Status == DeviceEntity.DeviceListStatus.Updated)
                return;
            if (e.Status == DeviceEntity.DeviceListStatus.New)
            {
                DeviceView v = CreateDeviceView(e.DeviceEnt, _Filter);
                if (v != null)
                {
                    // A late view missed the constructor loop, so it gets the current selection
                    // state before Added is raised.
                    v.DeviceSelAllowed = DeviceSelAllowed;
                    OnDeviceViewUpdate(v, v.DriverObj.DeviceId, DeviceView.DeviceViewStatus.Added);
                }
            }

        }

        // device view needs an update
        void deviceView_Update(object sender, DeviceView.DeviceViewUpdateEventArgs e)
        {
            // The view is detached and removed before the event is forwarded, so handlers that
            // query the collection no longer find it.
            if (e.Status == DeviceView.DeviceViewStatus.Removed)
            {
                ((DeviceView)sender).Update -= deviceView_Update;
                ((DeviceView)sender).Checked -= deviceView_Checked;
                _DeviceViewList.Remove((DeviceView)sender);
            }
            // Every status, including Removed, is passed on to this collection's subscribers.
            OnDeviceViewUpdate((DeviceView)sender, e);
        }

        // one of the View check boxes was updated
        void deviceView_Checked(object sender, EventArgs e)
        {
            // NOTE: we do not attempt to look for what changed with the check state of the device view. 
            // Since it is currently an initial selection, and a request to update it. 
            // (it is prety cheap cpu wise and programming time) :)
            OnDeviceCheckedUpdate((DeviceView)sender);
        }

        /// <summary>
        /// Removes the static handler first so no new views are built during teardown, then drops
        /// outside subscribers before disposing the views.
        /// </summary>
        public void Dispose()
        {
            if (_IsDisposed)
                return;
            DeviceEntity.DeviceListUpdate -= sDeviceListChanged;
            Checked = null;
            Update = null;
            foreach (var v in _DeviceViewList)
            {
                v.Dispose();
            }
            // The list is cleared only after each view has been disposed.
            _DeviceViewList.Clear();
            _IsDisposed = true;
        }
        #endregion events
    }
}
