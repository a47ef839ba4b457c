/*
 * Builds a device-interface broadcast in unmanaged memory by hand and feeds it to Process. The
 * test then checks that events fire only for a registered VID/PID pair and only for
 * WM_DEVICECHANGE messages.
 */
using DordaTia.Utility;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

namespace DordaTia.Tests
{
    public class DeviceListenerTests
    {
        private const int WM_DEVICECHANGE = 0x0219;
        private const int DBT_DEVICEARRIVAL = 0x8000;
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

        // Sends a device-interface broadcast for the device path through Process, as the window
        // hook does.
        private static void Send(DeviceListener listener, int msg, int eventType, string devicePath)
        {
            // 28 header bytes plus two bytes per UTF-16 character, including the terminator. A
            // 10-character path needs 28 + 22 = 50 bytes.
            IntPtr broadcast = Marshal.AllocHGlobal(28 + 2 * (devicePath.Length + 1));
            try
            {
                Marshal.WriteInt32(broadcast, 0, 28 + 2 * (devicePath.Length + 1));
                // 5 is the device-interface type that Process requires at offset 4.
                Marshal.WriteInt32(broadcast, 4, 5);
                // Zeroes the reserved field and the GUID, bytes 8 through 27.
                for (int i = 8; i < 28; i += 4)
                {
                    Marshal.WriteInt32(broadcast, i, 0);
                }

                // Each char is written as two bytes starting at offset 28, where Process expects
                // dbcc_name.
                Marshal.Copy((devicePath + "\0").ToCharArray(), 0, broadcast + 28, devicePath.Length + 1);
                bool handled = false;
                // Process does not use hwnd, so a zero handle is enough.
                listener.Process(IntPtr.Zero, msg, new IntPtr(eventType), broadcast, ref handled);
            }
            finally
            {
                Marshal.FreeHGlobal(broadcast);
            }
        }

        [Fact]
        public void ProcessRaisesOnlyForAddedDevices()
        {
            DeviceListener listener = new DeviceListener();
            List<bool> events = new List<bool>();
            listener.RaiseDeviceEvent += (sender, e) => events.Add(e.IsConnected());
            listener.AddDevice(Common.Dev_VidPid);

            // The PID is lowercased to check that matching ignores case and that Process
            // uppercases before comparing.
            string added = $@"\\?\USB#VID_{Common.Dev_VidPid.strVID}&PID_{Common.Dev_VidPid.strPID.ToLower()}#5&1a2b3c&0&1#{{a5dcbf10-6530-11d2-901f-00c04fb951ed}}";
            Send(listener, WM_DEVICECHANGE, DBT_DEVICEARRIVAL, added);
            Send(listener, WM_DEVICECHANGE, DBT_DEVICEREMOVECOMPLETE, added);
            Assert.Equal(new List<bool> { true, false }, events);

            events.Clear();
            // The bootloader pair was never added, so no event is expected.
            Send(listener, WM_DEVICECHANGE, DBT_DEVICEARRIVAL, $@"\\?\USB#VID_{Common.BL_VidPid.strVID}&PID_{Common.BL_VidPid.strPID}#1");
            // 0x0010 is not WM_DEVICECHANGE, so Process returns before reading the broadcast.
            Send(listener, 0x0010, DBT_DEVICEARRIVAL, added);
            Assert.Empty(events);
        }
    }
}
