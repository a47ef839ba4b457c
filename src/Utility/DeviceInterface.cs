/*
 * Wraps the functions of a native updater library as Cdecl P/Invoke declarations, with instance
 * methods that mostly forward their arguments unchanged. The handle returned by OpenDev is the one
 * AbortBL, GetDevFWVer and CloseDev take, so a caller opens first and closes last. GetDevFWVer is
 * the one wrapper with logic of its own: it supplies a fixed buffer and turns a zero return into
 * an empty string. Delay blocks the calling thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace DordaTia.Utility
{
    /// <summary>
    /// Calls into the device maker's native updater library: DeviceUpgrade.dll beside the exe on
    /// Windows, libDeviceUpgrade.so elsewhere.
    /// </summary>
    public class DeviceInterface
    {
        /// <summary>
        /// Given without extension or prefix so the runtime's library probing can find the
        /// platform-specific file name.
        /// </summary>
        private const string DllName = "DeviceUpgrade";

        /// <summary>
        /// The callback goes across as a raw pointer, so whatever delegate produced it must be kept
        /// reachable by the caller for as long as the native side may call it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void upgrade_progress_percent(IntPtr callback);

        /// <summary>
        /// With no CharSet given, hexFile is marshalled as an ANSI string.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern Result upgrade_firmware_process(ushort vid, ushort pid, string hexFile, int mode, UpdateType updateType);

        /// <summary>
        /// A bool return without MarshalAs is read as a 4-byte Win32 BOOL, where any nonzero value
        /// becomes true.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool dev_is_exist(uint vid, uint pid, string serial, int index);

        /// <summary>
        /// The result is an opaque handle; the wrappers pass it back unchanged and never inspect
        /// it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr dev_open(uint vid, uint pid, ushort devPid, float blVer, int arg1, int arg2, int arg3, int arg4);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dev_abort_bl(IntPtr hDev);

        /// <summary>
        /// The StringBuilder is marshalled as a writable character buffer whose size is passed
        /// separately, so size must not exceed the builder's capacity.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern int dev_get_fw_ver(IntPtr hDev, bool flag, int index, StringBuilder buffer, int size);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl)]
        private static extern void dev_close(IntPtr hDev);

        public bool IsExist(uint vid, uint pid, string serial, int index)
        {
            return dev_is_exist(vid, pid, serial, index);
        }

        public IntPtr OpenDev(uint vid, uint pid, ushort devPid, float blVer, int arg1, int arg2, int arg3, int arg4)
        {
            return dev_open(vid, pid, devPid, blVer, arg1, arg2, arg3, arg4);
        }

        public void AbortBL(IntPtr hDev)
        {
            dev_abort_bl(hDev);
        }

        public string GetDevFWVer(IntPtr hDev, bool flag, int index)
        {
            StringBuilder buffer = new StringBuilder(64);
            // A return of 0 is treated as failure and yields an empty string; any other return
            // value means the buffer text is used, up to its 64-character capacity.
            if (dev_get_fw_ver(hDev, flag, index, buffer, buffer.Capacity) == 0)
            {
                return "";
            }

            return buffer.ToString();
        }

        public void CloseDev(IntPtr hDev)
        {
            dev_close(hDev);
        }

        /// <summary>
        /// Thread.Sleep blocks the caller, so calling this on the UI thread freezes the window for
        /// ms milliseconds.
        /// </summary>
        public void Delay(int ms)
        {
            Thread.Sleep(ms);
        }
    }
}
