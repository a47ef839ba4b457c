/*
 * Detects arrival and removal of registered USB devices by reading Windows device-change
 * broadcasts. Start registers a window for device-interface notifications, and that window's
 * message hook must pass each message to Process. Process keeps only arrival and remove-complete
 * broadcasts of the device-interface type. It pulls the VID and PID out of the device path and
 * raises RaiseDeviceEvent if that pair is in the list filled by AddDevice. RemoveAll empties the
 * list and drops the registration.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DordaTia.Utility
{
    /// <summary>
    /// Watches Windows device notifications and raises RaiseDeviceEvent when a device that was
    /// given to AddDevice arrives or is removed.
    /// </summary>
    public class DeviceListener
    {
        /// <summary>
        /// Message and event codes with their Windows SDK values.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        /// <summary>
        /// With this flag Windows ignores dbcc_classguid, so the all-zero GUID in the filter
        /// selects every interface class.
        /// </summary>
        private const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 4;

        /// <summary>
        /// Mirrors the broadcast header. dbcc_name marks only where the null-terminated UTF-16 path
        /// begins, at byte offset 28 after the 16-byte GUID.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            public char dbcc_name;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, ref DEV_BROADCAST_DEVICEINTERFACE filter, int flags);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterDeviceNotification(IntPtr handle);

        // AddDevice runs on a worker thread while Process runs on the UI thread, so both lock it.
        private List<VidPid> _devices = new List<VidPid>();

        private IntPtr _notification = IntPtr.Zero;

        public event EventHandler<DeviceListenerEvent> RaiseDeviceEvent;

        /// <summary>
        /// If registration fails, _notification stays zero and RemoveAll skips unregistering.
        /// </summary>
        public void Start(IntPtr hwnd)
        {
            DEV_BROADCAST_DEVICEINTERFACE filter = new DEV_BROADCAST_DEVICEINTERFACE();
            filter.dbcc_size = Marshal.SizeOf(filter);
            filter.dbcc_devicetype = DBT_DEVTYP_DEVICEINTERFACE;
            _notification = RegisterDeviceNotification(hwnd, ref filter, DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
        }

        /// <summary>
        /// Duplicates are kept, which is harmless because Process only asks whether the list
        /// contains the pair.
        /// </summary>
        public void AddDevice(VidPid vidPid)
        {
            lock (_devices)
            {
                _devices.Add(vidPid);
            }
        }

        /// <summary>
        /// After this, Process still runs on incoming messages but matches nothing, because the
        /// list is empty.
        /// </summary>
        public void RemoveAll()
        {
            lock (_devices)
            {
                _devices.Clear();
            }

            if (_notification != IntPtr.Zero)
            {
                UnregisterDeviceNotification(_notification);
                _notification = IntPtr.Zero;
            }
        }

        public void Process(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Some WM_DEVICECHANGE messages carry no broadcast structure, so a zero lParam must be
            // rejected before anything is read from it.
            if (msg != WM_DEVICECHANGE || lParam == IntPtr.Zero)
            {
                return;
            }

            long eventType = wParam.ToInt64();
            if (eventType != DBT_DEVICEARRIVAL && eventType != DBT_DEVICEREMOVECOMPLETE)
            {
                return;
            }

            // dbcc_devicetype follows dbcc_size in every broadcast header.
            if (Marshal.ReadInt32(lParam, 4) != DBT_DEVTYP_DEVICEINTERFACE)
            {
                return;
            }

            // Reads from the dbcc_name offset up to the terminating null.
            string devicePath = Marshal.PtrToStringUni(lParam + (int)Marshal.OffsetOf(typeof(DEV_BROADCAST_DEVICEINTERFACE), "dbcc_name"));
            // For a path with "VID_1234&PID_abcd", the matches capture "1234" and "abcd", and
            // ToUpper below turns these into "1234" and "ABCD". Only the first match of each
            // pattern is used.
            Match vid = Regex.Match(devicePath, "VID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            Match pid = Regex.Match(devicePath, "PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
            if (!vid.Success || !pid.Success)
            {
                return;
            }

            VidPid vidPid = new VidPid(vid.Groups[1].Value.ToUpper(), pid.Groups[1].Value.ToUpper());
            // The lock covers only the lookup, so handlers run without holding it, on whatever
            // thread called Process.
            bool added;
            lock (_devices)
            {
                // The match uses VidPid's Equals, so it depends on how that type compares values.
                added = _devices.Contains(vidPid);
            }

            if (added)
            {
                RaiseDeviceEvent?.Invoke(this, new DeviceListenerEvent(eventType == DBT_DEVICEARRIVAL));
            }
        }
    }
}
