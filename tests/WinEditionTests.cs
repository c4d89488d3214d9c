/*
 * Checks WinEdition.Get. Below major 6 the edition comes from the product type and suite mask.
 * From 6 on it comes from the WIN_PRODUCT_INFO code that Machine.Use sets.
 */
using Xunit;

namespace WindowsInfo.Tests
{
  public class WinEditionTests
  {
    /// <summary>
    /// On 5.2 with product type 3, mask 0x82 gives Data Center, 0x402 gives Enterprise, 0x400 gives
    /// Web and 0 gives Standard. Because 0x402 also holds the 0x400 bit, the 0x02 bit wins. Product
    /// type 2 and major 7 give Undefined.
    /// </summary>
    [Theory]
    [InlineData(4, 0, 1, 0, "Workstation (legacy)")]
    [InlineData(4, 0, 3, 0x02, "Enterprise Server")]
    [InlineData(4, 0, 3, 0x00, "Standard Server")]
    [InlineData(4, 0, 2, 0x00, "Undefined")]
    [InlineData(5, 1, 1, 0x200, "Home (legacy)")]
    [InlineData(5, 1, 1, 0x100, "Professional")]
    [InlineData(5, 0, 3, 0x82, "Data Center Server")]
    [InlineData(5, 0, 3, 0x02, "Advanced Server (legacy)")]
    [InlineData(5, 0, 3, 0x00, "Server (legacy)")]
    [InlineData(5, 2, 3, 0x82, "Data Center Server")]
    [InlineData(5, 2, 3, 0x402, "Enterprise Server")]
    [InlineData(5, 2, 3, 0x400, "Web Server")]
    [InlineData(5, 2, 3, 0x00, "Standard Server")]
    [InlineData(5, 2, 2, 0x00, "Undefined")]
    [InlineData(7, 0, 1, 0x00, "Undefined")]
    public void SuiteBitsAndProductTypeGiveTheEdition(int major, int minor, int product, int suiteMask, string expected)
    {
      Assert.Equal(expected, WinEdition.Get(major, minor, 0, 0, product, suiteMask).ToString());
    }

    /// <summary>
    /// Product info 57 is unknown, so Get returns null and the null-conditional ToString yields
    /// null. Major 10 with no product info set gives Undefined.
    /// </summary>
    [Theory]
    [InlineData(6, "WIN_PRODUCT_INFO=1", "Ultimate")]
    [InlineData(10, "WIN_PRODUCT_INFO=48", "Professional")]
    [InlineData(6, "WIN_PRODUCT_INFO=57", null)]
    [InlineData(10, "", "Undefined")]
    public void ProductInfoGivesTheEditionFrom6On(int major, string machine, string expected)
    {
      Machine.Use(machine);

      Assert.Equal(expected, WinEdition.Get(major, 0, 0, 0, 1, 0)?.ToString());
    }
  }
}
