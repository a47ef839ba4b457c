/*
 * Event data telling whether the matched device arrived (true) or was removed (false).
 */
using System;

namespace DordaTia.Utility
{
    public class DeviceListenerEvent : EventArgs
    {
        private bool _connected;

        public DeviceListenerEvent(bool connected)
        {
            _connected = connected;
        }

        public bool IsConnected()
        {
            return _connected;
        }
    }
}
