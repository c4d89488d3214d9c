/*
 * Checks release naming through the example program, run in a child process by Machine.RunExample
 * because OsVersionInfo.Current is read once a process. FullOsName is instead checked in this
 * process through TestOsVersion5 on a fresh OsVersionInfo. Expected text is matched with Contains,
 * so an expected prefix ending in "[" leaves the suites and version tail unchecked.
 */
using Xunit;

namespace WindowsInfo.Tests
{
  public class WinVersionTests
  {
    /// <summary>
    /// A Windows 7 SP1 workstation: suite 0x100 shows as Single User Terminal Server, architecture
    /// 9 as x64 and product info 1 as Ultimate.
    /// </summary>
    private const string Win7Sp1 = "WIN_MAJOR=6;WIN_MINOR=1;WIN_BUILD=7601;WIN_PLATFORM=2;WIN_CSD=Service Pack 1;WIN_SP_MAJOR=1;WIN_SUITE=0x100;WIN_PRODUCT_TYPE=1;WIN_ARCH=9;WIN_PRODUCT_INFO=1";

    [Fact]
    public void DiscoverNamesTheRunningRelease()
    {
      // Traced as release "Windows 7", edition Ultimate, suites in brackets, "Service Pack 1.0"
      // with the unset minor as 0, then "Ver 6.1.7601" and a trailing space before the newline.
      Assert.Contains("Windows 7 Ultimate [Single User Terminal Server] Service Pack 1.0 Ver 6.1.7601 \n", Machine.RunExample(Win7Sp1));
    }

    [Fact]
    public void RunningWindowsVersionGivesTheRawValues()
    {
      // Rows appear in the order Program.cs prints them. Extended is True because major 6 takes
      // the extended path.
      Assert.Contains("Platform: Win32Nt\nProduct type: Workstation\nArchitecture: x64\nService pack: Service Pack 1\nExtended: True\n", Machine.RunExample(Win7Sp1));
    }

    /// <summary>
    /// Major 10 gives Windows 10 for product type 1 and Server 2016 for product type 2. For major 6
    /// the minor picks 2008, 2008 R2, 2012 or 8.1 together with the product type. On 5.2, suite
    /// 0x8000 gives Home Server and WIN_SERVERR2=1 gives 2003 R2. Unlisted minors such as 6.4, 5.3
    /// and 4.5 print an "Invalid Win32Windows MinorVersion" message.
    /// </summary>
    [Theory]
    [InlineData("WIN_MAJOR=10;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1;WIN_PRODUCT_INFO=48", "Windows 10 Professional [")]
    [InlineData("WIN_MAJOR=10;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=2;WIN_PRODUCT_INFO=8", "Windows Server 2016 Data Center Server [")]
    [InlineData("WIN_MAJOR=6;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=3;WIN_PRODUCT_INFO=7", "Windows Server 2008 Standard Server [")]
    [InlineData("WIN_MAJOR=6;WIN_MINOR=1;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=3;WIN_PRODUCT_INFO=7", "Windows Server 2008 R2 Standard Server [")]
    [InlineData("WIN_MAJOR=6;WIN_MINOR=2;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=2;WIN_PRODUCT_INFO=8", "Windows Server 2012 Data Center Server [")]
    [InlineData("WIN_MAJOR=6;WIN_MINOR=3;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1;WIN_PRODUCT_INFO=48", "Windows 8.1 Professional [")]
    [InlineData("WIN_MAJOR=6;WIN_MINOR=4;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1", "Invalid Win32Windows MinorVersion: 4")]
    [InlineData("WIN_MAJOR=5;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=3;WIN_SUITE=0x80", "Windows 2000 Data Center Server [Data Center]")]
    [InlineData("WIN_MAJOR=5;WIN_MINOR=1;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1;WIN_SUITE=0x200", "Windows XP Home (legacy) [Personal]")]
    [InlineData("WIN_MAJOR=5;WIN_MINOR=2;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1;WIN_SUITE=0x100", "Windows XP x64 Professional [")]
    [InlineData("WIN_MAJOR=5;WIN_MINOR=2;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=3;WIN_SUITE=0x8000", "Windows Home Server Standard Server [")]
    [InlineData("WIN_MAJOR=5;WIN_MINOR=2;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=3;WIN_SUITE=0x110", "Windows 2003 Standard Server [")]
    [InlineData("WIN_MAJOR=5;WIN_MINOR=2;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=3;WIN_SUITE=0x10;WIN_SERVERR2=1", "Windows 2003 R2 Standard Server [")]
    [InlineData("WIN_MAJOR=5;WIN_MINOR=3;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1", "Invalid Win32Windows MinorVersion: 3")]
    [InlineData("WIN_MAJOR=4;WIN_PLATFORM=2;WIN_CSD=Service Pack 6;WIN_SP_MAJOR=6;WIN_PRODUCT_TYPE=3;WIN_SUITE=2", "Windows NT 4.0 Enterprise Server [Enterprise] Service Pack 6.0 Ver 4.0.0 ")]
    [InlineData("WIN_MAJOR=3;WIN_MINOR=51;WIN_BUILD=1057;WIN_PLATFORM=2", "Windows NT 3.51 Undefined [] Service Pack 0.0 Ver 3.51.1057 ")]
    [InlineData("WIN_MAJOR=3;WIN_MINOR=10;WIN_PLATFORM=0", "Windows 32s Undefined [")]
    [InlineData("WIN_MAJOR=4;WIN_PLATFORM=1", "Windows 95 Undefined [")]
    [InlineData("WIN_MAJOR=4;WIN_MINOR=10;WIN_PLATFORM=1;WIN_PRODUCT_TYPE=1", "Windows 98 Workstation (legacy) [")]
    [InlineData("WIN_MAJOR=4;WIN_MINOR=90;WIN_PLATFORM=1;WIN_PRODUCT_TYPE=1", "Windows ME Workstation (legacy) [")]
    [InlineData("WIN_MAJOR=4;WIN_MINOR=5;WIN_PLATFORM=1;WIN_PRODUCT_TYPE=1", "Invalid Win32Windows MinorVersion: 5")]
    [InlineData("WIN_MAJOR=7;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1", "Undefined  [] Service Pack 0.0 Ver 0.0.0 ")]
    public void DiscoverChoosesTheReleaseByMajorVersion(string machine, string expected)
    {
      // Platform 0 gives 32s and platform 1 the 95, 98 and ME names by minor. Unset build and
      // service pack values print as 0, and major 7 falls through to "Undefined" with an empty
      // release name and zeroed version.
      Assert.Contains(expected, Machine.RunExample(machine));
    }

    [Fact]
    public void FullOsNameMatchesFullNameAndCarriesTheExtendedFlag()
    {
      Machine.Use("WIN_MAJOR=5;WIN_MINOR=1;WIN_BUILD=2600;WIN_PLATFORM=2;WIN_SP_MAJOR=3;WIN_PRODUCT_TYPE=1;WIN_SUITE=0x100");
      // TestOsVersion5 is called directly with the info, so no child process is needed. The unset
      // service pack minor prints as 3.0.
      WinVersion xp = WinVersion.TestOsVersion5(new OsVersionInfo());

      Assert.Equal("Windows XP Professional [Single User Terminal Server] Service Pack 3.0 Ver 5.1.2600 ", xp.FullOsName);
      // FullName returns the same string as FullOsName.
      Assert.Equal(xp.FullOsName, xp.FullName());
      Assert.True(xp.FlagHasExtended);
    }
  }
}
