/*
 * Checks SystemInfo and FLibConverter on the machine running the tests. The first test builds its
 * expected caption from /etc/os-release and compares it with SystemInfo's report, along with the
 * bitness, product type and OS version. It also checks the message given for an unreachable host.
 * The other tests cover the static version-range lookups and the conversion of times to and from
 * DMTF text.
 */
using System;
using System.IO;
using System.Linq;
using FuncLib;
using Xunit;

namespace Setup.Tests
{
    public class WmiTests
    {
        [Fact]
        public void SystemInfoReadsThisMachineOverWmi()
        {
            SystemInfo info = new SystemInfo();
            // Substring(12) drops the 12-character "PRETTY_NAME=" prefix, and Trim removes the
            // surrounding quotes.
            string caption = File.ReadAllLines("/etc/os-release").First(l => l.StartsWith("PRETTY_NAME=")).Substring(12).Trim('"');
            bool is64 = Environment.Is64BitOperatingSystem;
            Assert.Null(info.SystemInfoException);
            Assert.Equal(is64 ? SystemInfo.OSArchitectures.bit64 : SystemInfo.OSArchitectures.bit32, info.OSArchitecture);
            Assert.Equal(SystemInfo.ProductTypes.Workstation, info.ProductType);
            Assert.Equal(Environment.OSVersion.Version, info.Version);
            Assert.Equal(caption + (is64 ? " (64-bit)" : " (32-bit)"), info.ToString());
            Assert.Equal("Computer 'no-such-host.invalid' is not reachable.", new SystemInfo("no-such-host.invalid").ToString());
        }

        [Fact]
        public void VersionRangeListsHoldTheTypesWithinTheBounds()
        {
            Assert.Equal(new[] { "Windows Server 2008 R2 (version 6.1)", "Windows Server 2012 (version 6.2)" },
                SystemInfo.GetServerTypesByVersion(new Version(6, 1), new Version(6, 2)));
            // The range from MinVersion to MaxVersion takes in every type: 4 server types and 7
            // workstation types.
            Assert.Equal(4, SystemInfo.GetServerTypesByVersion(SystemInfo.MinVersion, SystemInfo.MaxVersion).Count);
            Assert.Equal(new[] { "Windows 8.1 (version 6.3)", "Windows 10 (version 10.0)" },
                SystemInfo.GetWorkstationTypeByVersion(new Version(6, 3), SystemInfo.MaxVersion));
            Assert.Equal(7, SystemInfo.GetWorkstationTypeByVersion(SystemInfo.MinVersion, SystemInfo.MaxVersion).Count);
            // No type falls between 6.4 and 9.9, so the result is an empty list rather than null.
            Assert.Empty(SystemInfo.GetWorkstationTypeByVersion(new Version(6, 4), new Version(9, 9)));
        }

        [Fact]
        public void DmtfDateTimeConvertsBothWaysAndBadTextGivesMinValue()
        {
            DateTime time = new DateTime(2020, 1, 2, 3, 4, 5, 678);
            string dmtf = FLibConverter.DateTimeToDMTFDateTime(time);
            // The DMTF form is yyyyMMddHHmmss.ffffff, followed by a sign and a three-digit UTC
            // offset in minutes.
            Assert.Matches(@"^20200102030405\.678000[+-]\d{3}$", dmtf);
            Assert.Equal(time, FLibConverter.DMTFDateTimeToDateTime(dmtf));
            // "-060" means 60 minutes behind UTC, so 03:04:05 at that offset is 04:04:05 UTC, then
            // shown in this machine's local time.
            Assert.Equal(new DateTime(2020, 1, 2, 4, 4, 5, DateTimeKind.Utc).ToLocalTime(), FLibConverter.DMTFDateTimeToDateTime("20200102030405.000000-060"));
            // Text not in DMTF form converts to DateTime.MinValue instead of throwing.
            Assert.Equal(DateTime.MinValue, FLibConverter.DMTFDateTimeToDateTime("2020-01-02"));
        }
    }
}
