namespace DordaTia.Utility
{
    public static class Common
    {
        // The device's USB IDs in normal and in bootloader mode, as four uppercase hex digits.
        // These are placeholders: set them to the product's IDs.
        public static VidPid Dev_VidPid = new VidPid("1234", "ABCD");

        public static VidPid BL_VidPid = new VidPid("1234", "ABCE");

        public static DeviceInterface _device = new DeviceInterface();
    }
}
