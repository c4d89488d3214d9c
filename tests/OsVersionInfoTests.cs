/*
 * Constructs OsVersionInfo on simulated machines set through Machine.Use and checks which fields
 * it fills, how it maps raw codes to enums, and which reports make the constructor throw. The
 * tests run one after another because Machine.Use changes process-wide variables that each new
 * OsVersionInfo reads.
 */
using System;
using Xunit;

namespace WindowsInfo.Tests
{
  public class OsVersionInfoTests
  {
    /// <summary>
    /// The extended path is taken from major 5 on, for 4.10, and for major 4 with a "Service Pack
    /// 6" string, but not for major 4 with "Service Pack 5" or for 3.51.
    /// </summary>
    [Theory]
    [InlineData("WIN_MAJOR=3;WIN_MINOR=51", false)]
    [InlineData("WIN_MAJOR=4;WIN_CSD=Service Pack 5", false)]
    [InlineData("WIN_MAJOR=4;WIN_CSD=Service Pack 6", true)]
    [InlineData("WIN_MAJOR=4;WIN_MINOR=10", true)]
    [InlineData("WIN_MAJOR=5", true)]
    public void VersionDecidesTheExtendedPath(string machine, bool extended)
    {
      // Platform 2 and product type 1 are appended to every case, so only the version and service
      // pack string vary.
      Machine.Use(machine + ";WIN_PLATFORM=2;WIN_PRODUCT_TYPE=1");

      Assert.Equal(extended, new OsVersionInfo().FlagHasExtended);
    }

    [Fact]
    public void BasicPathLeavesTheExtendedFieldsUnset()
    {
      Machine.Use("WIN_MAJOR=4;WIN_BUILD=1381;WIN_PLATFORM=2;WIN_CSD=Service Pack 5;WIN_SP_MAJOR=5;WIN_SUITE=2;WIN_PRODUCT_TYPE=3");
      var info = new OsVersionInfo();

      Assert.Equal(WinVersion.Platform.Win32Nt, info.OsPlatform);
      Assert.Equal(1381, info.BuildNumber);
      Assert.Equal("Service Pack 5", info.OsCsdVersion);
      // On the basic path the service pack number stays 0, the suite null and the product Invalid,
      // although WIN_SP_MAJOR, WIN_SUITE and WIN_PRODUCT_TYPE are set; only platform, build and
      // the service pack string come through.
      Assert.Equal(0, info.OsMajorService);
      Assert.Null(info.OsSuite);
      Assert.Equal(WinVersion.Product.Invalid, info.OsProduct);
    }

    [Fact]
    public void ExtendedPathFillsServicePackSuiteAndProduct()
    {
      Machine.Use("WIN_MAJOR=5;WIN_MINOR=2;WIN_PLATFORM=2;WIN_SP_MAJOR=2;WIN_SP_MINOR=1;WIN_SUITE=2;WIN_PRODUCT_TYPE=2");
      var info = new OsVersionInfo();

      Assert.Equal(2, info.OsMajorService);
      Assert.Equal(1, info.OsMinorService);
      Assert.Same(WinSuite.Enterprise, info.OsSuite);
      Assert.Equal(WinVersion.Product.DomainController, info.OsProduct);
    }

    [Fact]
    public void SuiteMaskOfSeveralBitsGivesNoSuite()
    {
      // Mask 0x110 has two bits set (0x100 and 0x10), so no single suite matches and OsSuite is
      // null.
      Machine.Use("WIN_MAJOR=5;WIN_PLATFORM=2;WIN_SUITE=0x110;WIN_PRODUCT_TYPE=3");

      Assert.Null(new OsVersionInfo().OsSuite);
    }

    [Theory]
    [InlineData("0", WinVersion.Architecture.x86)]
    [InlineData("9", WinVersion.Architecture.x64)]
    [InlineData("6", WinVersion.Architecture.x64)]
    public void ProcessorArchitectureMapsToX86OrX64(string code, WinVersion.Architecture expected)
    {
      // Codes 9 and 6 both give x64 and 0 gives x86, while code 5 throws in the test below.
      Machine.Use("WIN_MAJOR=3;WIN_PLATFORM=2;WIN_ARCH=" + code);

      Assert.Equal(expected, new OsVersionInfo().OsArchitecture);
    }

    /// <summary>
    /// An empty machine makes the version call fail with the shown error code. Platform 4 and
    /// product type 4 are rejected with InvalidOperationException and architecture 5 with
    /// ApplicationException.
    /// </summary>
    [Theory]
    [InlineData("", typeof(InvalidOperationException), "Failed to get OSVersionInfo. Error = 0x00000016")]
    [InlineData("WIN_MAJOR=3;WIN_PLATFORM=4", typeof(InvalidOperationException), "Invalid PlatformId: 4")]
    [InlineData("WIN_MAJOR=5;WIN_PLATFORM=2;WIN_PRODUCT_TYPE=4", typeof(InvalidOperationException), "Invalid ProductType: 4")]
    [InlineData("WIN_MAJOR=3;WIN_PLATFORM=2;WIN_ARCH=5", typeof(ApplicationException), "Unknown architecture: 5")]
    public void BadReportsStopConstruction(string machine, Type type, string message)
    {
      Machine.Use(machine);

      Exception error = Assert.ThrowsAny<Exception>(() => new OsVersionInfo());
      // IsType checks the exact type, so a subclass of the expected exception would fail here.
      Assert.IsType(type, error);
      Assert.Equal(message, error.Message);
    }
  }
}
