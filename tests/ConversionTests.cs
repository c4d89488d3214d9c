/*
 * Checks the implicit int conversions of WinVersion, WinEdition and WinSuite and the explicit
 * conversion back to int. A known code gives a shared instance and an unknown code gives null.
 */
using Xunit;

namespace WindowsInfo.Tests
{
  public class ConversionTests
  {
    [Fact]
    public void CodesLookUpTheirReleaseEditionAndSuite()
    {
      WinVersion version = 14;
      WinEdition edition = 7;
      WinSuite suite = 1024;

      // Assert.Same passes only if the conversion hands back that very static instance, not an
      // equal copy.
      Assert.Same(WinVersion.Vista, version);
      Assert.Same(WinEdition.ServerStandard, edition);
      Assert.Same(WinSuite.Blade, suite);
      Assert.Equal(1024, (int)WinSuite.Blade);
      Assert.Equal(WinSuite.OsSuites.StorageServer, (WinSuite.OsSuites)(int)WinSuite.ServerStorage);
      Assert.Equal(WinSuite.OsSuites.WhServer, (WinSuite.OsSuites)(int)WinSuite.ServerHome);
    }

    [Fact]
    public void UnknownCodesGiveNull()
    {
      WinVersion version = 12;
      WinEdition edition = 57;
      WinSuite suite = 3;

      Assert.Null(version);
      Assert.Null(edition);
      Assert.Null(suite);
      // A null WinSuite converts to -1 rather than throwing.
      Assert.Equal(-1, (int)(WinSuite)null);
    }
  }
}
