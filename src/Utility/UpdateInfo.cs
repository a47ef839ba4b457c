/*
 * Reads firmware package entries from a .resources file through a ResourceSet, building each key
 * from the firmware index n and, for lines and sectors, the position i. A missing string key
 * yields null, a missing count or size converts to 0, and a missing sector is returned as null.
 * GetString throws if the stored value is not a string.
 */
using System;
using System.Resources;

namespace DordaTia.Utility
{
    /// <summary>
    /// The firmware package: a .resources file whose keys end with the firmware index n and, for
    /// lines and sectors, the position i.
    /// </summary>
    public class UpdateInfo
    {
        private ResourceSet _resources;

        public string ActDevFWVer { get; set; }

        public int DevSameVer { get; set; }

        public UpdateInfo(string path)
        {
            // The whole file is opened here, so a missing or malformed path fails at construction
            // rather than at the first getter call.
            _resources = new ResourceSet(path);
        }

        public string GetDevFWVer(int n)
        {
            return _resources.GetString($"DevFWVer{n}");
        }

        public uint GetDevFWLineNum(int n)
        {
            return Convert.ToUInt32(_resources.GetObject($"DevFWLineNum{n}"));
        }

        public string GetDevFWLine(int n, int i)
        {
            return _resources.GetString($"DevFWLine{n}_{i}");
        }

        public uint GetFlashFWLineNum(int n)
        {
            return Convert.ToUInt32(_resources.GetObject($"FlashFWLineNum{n}"));
        }

        public string GetFlashFWLine(int n, int i)
        {
            return _resources.GetString($"FlashFWLine{n}_{i}");
        }

        public long GetFlashFWFileSize(int n)
        {
            return Convert.ToInt64(_resources.GetObject($"FlashFWFileSize{n}"));
        }

        public byte[] GetFlashFWSector(int n, int i)
        {
            // This cast throws if the entry exists but is not a byte array.
            return (byte[])_resources.GetObject($"FlashFWSector{n}_{i}");
        }
    }
}
