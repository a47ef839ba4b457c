/*
 * Loads DeviceUpdater.resources from the test output directory. It checks that firmware 1 has a
 * version in x.yy.zz form and that every stored line is a well-formed Intel HEX record ending in
 * an end-of-file record.
 */
using DordaTia.Utility;
using System;
using System.Globalization;
using System.IO;
using Xunit;

namespace DordaTia.Tests
{
    public class UpdateInfoTests
    {
        private static UpdateInfo LoadPackage()
        {
            return new UpdateInfo(Path.Combine(AppContext.BaseDirectory, "DeviceUpdater.resources"));
        }

        [Fact]
        public void PackageHoldsVersionAndValidHexImage()
        {
            UpdateInfo info = LoadPackage();

            // The version check compares text, so the version keeps the x.yy.zz widths.
            Assert.Matches(@"^\d\.\d\d\.\d\d$", info.GetDevFWVer(1));

            uint lineNum = info.GetDevFWLineNum(1);
            Assert.True(lineNum > 1);
            for (int i = 0; i < lineNum; i++)
            {
                string line = info.GetDevFWLine(1, i);
                Assert.Matches("^:([0-9A-F]{2})+$", line);
                int sum = 0;
                // Adds every byte after the colon, including the checksum; a valid record sums to
                // 0 mod 256. For ":00000001FF", 0x00 + 0x00 + 0x00 + 0x01 + 0xFF = 0x100, whose
                // low byte is 0.
                for (int j = 1; j < line.Length; j += 2)
                {
                    sum += int.Parse(line.Substring(j, 2), NumberStyles.HexNumber);
                }

                Assert.Equal(0, sum & 0xFF);
                // The colon, count, address, type and checksum fields take 11 characters, plus two
                // characters per data byte given by the count.
                Assert.Equal(line.Length, 11 + 2 * int.Parse(line.Substring(1, 2), NumberStyles.HexNumber));
            }

            Assert.Equal(":00000001FF", info.GetDevFWLine(1, (int)lineNum - 1));
            // Index lineNum must be absent, which confirms that the stored count matches the
            // number of lines.
            Assert.Null(info.GetDevFWLine(1, (int)lineNum));
        }
    }
}
