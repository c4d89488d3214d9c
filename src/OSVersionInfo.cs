/*
 * Collects the running Windows version once per process through Win32 calls and exposes it as
 * read-only properties. The constructor first calls GetVersionEx with the basic OSVERSIONINFO
 * layout. The reported version decides whether the extended OSVERSIONINFOEX layout is requested,
 * and the private fields are filled from whichever structure was used. GetSystemInfo then sets the
 * architecture. Small mapping methods turn the numeric codes from the native structures into
 * WinVersion and WinSuite values, and any code outside the known set aborts construction with an
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using System.Globalization;

// ReSharper disable RedundantBaseQualifier
namespace WindowsInfo
{
  /// <summary>
  /// Provides advanced information about the current OS.
  /// </summary>
  public class OsVersionInfo
  {
    private WinVersion.Platform _osPlatformId;

    /// <summary>
    /// Set only on the extended path, from the suite mask, and null when only the basic structure
    /// was read. It is also null when the mask is not exactly one registered WinSuite value (see
    /// GetOSSuiteFlags).
    /// </summary>
    private WinSuite _osSuiteFlags;
    private ushort _osSuiteMask;
    private WinVersion.Product _osProductType;
    private WinVersion.Architecture _osArchitecture;
    private int _osMajorVersion;
    private int _osMinorVersion;
    /// <summary>
    /// The service pack numbers, reserved byte, suite and product type are filled only by
    /// InitOsVersionInfoEx; on the basic path they keep their default values.
    /// </summary>
    private short _osMajorService;
    private short _osMinorService;
    private int _buildNumber;
    private byte _osReserved;

    private string _osCsdVersion = string.Empty;
    /// <summary>
    /// True only after InitOsVersionInfoEx has succeeded, so callers can tell whether the suite,
    /// product type and service pack fields carry real data.
    /// </summary>
    private bool _flagHasExtended;
    private static OsVersionInfo sCurrent;

    [DllImport("user32.dll", SetLastError = false)]
    public static extern int GetSystemMetrics(int nIndex);
    public bool FlagHasExtended
    {
      get { return _flagHasExtended; }
    }

    public string OsCsdVersion
    {
      get { return _osCsdVersion; }
    }

    public byte OsReserved
    {
      get { return _osReserved; }
    }

    public int BuildNumber
    {
      get { return _buildNumber; }
    }

    public short OsMinorService
    {
      get { return _osMinorService; }
    }

    public short OsMajorService
    {
      get { return _osMajorService; }
    }

    public WinVersion.Platform OsPlatform
    {
      get { return _osPlatformId; }
    }

    public WinVersion.Product OsProduct
    {
      get { return _osProductType; }
    }
    public WinSuite OsSuite
    {
      get { return _osSuiteFlags; }
    }

    public ushort OsSuiteMask
    {
      get { return _osSuiteMask; }
    }

    public WinVersion.Architecture OsArchitecture
    {
      get { return _osArchitecture; }
    }

    public int OsMajorVersion
    {
      get { return _osMajorVersion; }
    }

    public int OsMinorVersion
    {
      get { return _osMinorVersion; }
    }

    /// <summary>
    /// Creates the shared instance on first access, and every later read returns that same object,
    /// so the system is queried once. If the constructor throws, sCurrent stays null and the next
    /// access tries again.
    /// </summary>
    public static OsVersionInfo Current
    {
      get
      {
        if (sCurrent == null)
        {
          sCurrent = new OsVersionInfo();
        }

        return sCurrent;
      }
    }

    /// <summary>
    /// Values of the PlatformId field returned by GetVersionEx, matched in GetOsPlatformId.
    /// </summary>
    private static class VerPlatformId
    {
      public const int Win32s = 0;
      public const int Win32Windows = 1;
      public const int Win32NT = 2;
      public const int WinCE = 3;
    }


    private static class VerSuiteMask
    {
      public const uint VER_SERVER_NT = 0x80000000;
      public const uint VER_WORKSTATION_NT = 0x40000000;
      public const ushort VER_SUITE_SMALLBUSINESS = 0x00000001;
      public const ushort VER_SUITE_ENTERPRISE = 0x00000002;
      public const ushort VER_SUITE_BACKOFFICE = 0x00000004;
      public const ushort VER_SUITE_COMMUNICATIONS = 0x00000008;
      public const ushort VER_SUITE_TERMINAL = 0x00000010;
      public const ushort VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x00000020;
      public const ushort VER_SUITE_EMBEDDEDNT = 0x00000040;
      public const ushort VER_SUITE_DATACENTER = 0x00000080;
      public const ushort VER_SUITE_SINGLEUSERTS = 0x00000100;
      public const ushort VER_SUITE_PERSONAL = 0x00000200;
      public const ushort VER_SUITE_BLADE = 0x00000400;
      public const ushort VER_SUITE_EMBEDDED_RESTRICTED = 0x00000800;
    }

    private static class VerArchitecture
    {
      public const ushort INTEL = 0;
      public const ushort MIPS = 1;
      public const ushort ALPHA = 2;
      public const ushort PPC = 3;
      public const ushort SHX = 4;
      public const ushort ARM = 5;
      public const ushort IA64 = 6;
      public const ushort ALPHA64 = 7;
      public const ushort MSIL = 8;
      public const ushort AMD64 = 9;
      public const ushort IA32_ON_WIN64 = 10;
      public const ushort UNKNOWN = 0xFFFF;
    }

    /// <summary>
    /// Values of the ProductType byte of OSVERSIONINFOEX; any other value makes GetOSProductType
    /// throw.
    /// </summary>
    private static class VerProductType
    {
      public const byte VER_NT_WORKSTATION = 1;
      public const byte VER_NT_DOMAIN_CONTROLLER = 2;
      public const byte VER_NT_SERVER = 3;
    }

    /// <remarks>
    /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/osversioninfo_str.asp
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class OSVERSIONINFO
    {
      public OSVERSIONINFO()
      {
        // GetVersionEx reads this size field to tell which structure it was given, so it must be
        // set before the call. Marshal.SizeOf measures the marshalled layout, including the
        // 128-character CSDVersion buffer.
        this.OSVersionInfoSize = Marshal.SizeOf(this);
      }

      public int OSVersionInfoSize;
      public int MajorVersion;
      public int MinorVersion;
      public int BuildNumber;
      public int PlatformId;

      /// <summary>
      /// With CharSet.Auto the string is marshalled as a fixed 128-character inline buffer, Unicode
      /// on NT-based systems. It comes back holding the service pack text, for example "Service
      /// Pack 6", or an empty string.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string CSDVersion;

      private void StopTheCompilerComplaining()
      {
        this.MajorVersion = this.MinorVersion = this.BuildNumber = this.PlatformId = 0;
        this.CSDVersion = string.Empty;
      }
    }

    /// <remarks>
    /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/osversioninfo_str.asp
    /// </remarks>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public class OSVERSIONINFOEX
    {
      /// <summary>
      /// The same size rule as OSVERSIONINFO applies; the larger size is what makes GetVersionEx
      /// fill the service pack, suite and product fields that follow CSDVersion.
      /// </summary>
      public OSVERSIONINFOEX()
      {
        this.OSVersionInfoSize = Marshal.SizeOf(this);
      }

      public int OSVersionInfoSize;
      public int MajorVersion;
      public int MinorVersion;
      public int BuildNumber;
      public int PlatformId;

      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
      public string CSDVersion;
      public short ServicePackMajor;
      public short ServicePackMinor;
      /// <summary>
      /// Field order and widths must match the native structure exactly, because
      /// LayoutKind.Sequential maps the fields by position.
      /// </summary>
      public ushort SuiteMask;
      public byte ProductType;
      public byte Reserved;
    }


    public static class NativeMethods
    {
      /// <summary>
      /// Two overloads of the same export, where the managed class type passed decides which layout
      /// and size is marshalled. Both return false on failure, and because SetLastError is set, the
      /// error is then available through Marshal.GetLastWin32Error.
      /// </summary>
      [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern bool GetVersionEx([In, Out] OSVERSIONINFO osVersionInfo);

      [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern bool GetVersionEx([In, Out] OSVERSIONINFOEX osVersionInfoEx);

      [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
      public static extern void GetSystemInfo([MarshalAs(UnmanagedType.Struct)] ref SYSTEM_INFO lpSystemInfo);

      /// <summary>
      /// Writes the numeric product type for the given version and service pack into edition, and
      /// returns false on failure; WinEdition.Get maps that number to a WinEdition.
      /// </summary>
      [DllImport("Kernel32.dll")]
      public static extern bool GetProductInfo(int osMajorVersion, int osMinorVersion, int spMajorVersion, int spMinorVersion, out int edition);
    }


    /// <summary>
    /// Mirrors the native union at the start of SYSTEM_INFO: wProcessorArchitecture shares offset 0
    /// with the low 16 bits of dwOemId, and wReserved takes the high 16 bits.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct _PROCESSOR_INFO_UNION
    {
      [FieldOffset(0)]
      internal uint dwOemId;
      [FieldOffset(0)]
      internal ushort wProcessorArchitecture;
      [FieldOffset(2)]
      internal ushort wReserved;
    }

    public struct SYSTEM_INFO
    {
      /// <summary>
      /// Must stay the first field so the union lines up with the start of the native structure.
      /// The IntPtr fields below are pointer-sized, so the same declaration fits 32-bit and 64-bit
      /// processes.
      /// </summary>
      internal _PROCESSOR_INFO_UNION uProcessorInfo;
      public uint dwPageSize;
      public IntPtr lpMinimumApplicationAddress;
      public IntPtr lpMaximumApplicationAddress;
      public IntPtr dwActiveProcessorMask;
      public uint dwNumberOfProcessors;
      public uint dwProcessorType;
      public uint dwAllocationGranularity;
      public ushort dwProcessorLevel;
      public ushort dwProcessorRevision;
    }

    /// <summary>
    /// Once-per-process initialization
    /// </summary>
    public OsVersionInfo()
    {
      // The basic structure is read first in every case; its version numbers decide whether a
      // second call requests the extended structure.
      OSVERSIONINFO osVersionInfo = new OSVERSIONINFO();

      if (!UseOSVersionInfoEx(osVersionInfo))
      {
        InitOsVersionInfo(osVersionInfo);
      }
      else
      {
        InitOsVersionInfoEx();
      }

      // Runs after either version path, so the architecture is always set.
      InitArchitecture();
    }

    /// <summary>
    /// Fills info through GetVersionEx and throws if the call fails. A major version above 4
    /// chooses the extended path (5.1 gives true) and one below 4 never does. For major 4, a minor
    /// above 0 chooses it, and 4.0 chooses it only when CSDVersion is exactly "Service Pack 6", so
    /// 4.0 with "Service Pack 5" returns false.
    /// </summary>
    private static bool UseOSVersionInfoEx(OSVERSIONINFO info)
    {
      // Attempt to call GetVersionEx using the OSVERSIONINFOEX structure,
      // which is supported on Windows 2000 or later.  

      if (!NativeMethods.GetVersionEx(info))
      {
        // Read immediately after the failed call, before another call can overwrite the thread's
        // last error. The code is formatted as eight hex digits, so 5 becomes 0x00000005.
        var errorCode = Marshal.GetLastWin32Error();
        throw new InvalidOperationException("Failed to get OSVersionInfo. Error = 0x" + errorCode.ToString("X8", CultureInfo.CurrentCulture));
      }

      // If OSVERSIONINFOEX doesn't work, return OSVERSIONINFO.  
      if (info.MajorVersion < 4) return false;
      else if (info.MajorVersion > 4) return true;
      else if (info.MinorVersion < 0) return false;
      else if (info.MinorVersion > 0) return true;
      else if (info.CSDVersion == "Service Pack 6") return true;
      else return false;
    }

    /// <summary>
    /// Basic path: copies only the platform, version, build and service pack text; the other fields
    /// keep their defaults and FlagHasExtended stays false.
    /// </summary>
    private void InitOsVersionInfo(OSVERSIONINFO info)
    {
      _osPlatformId = GetOsPlatformId(info.PlatformId);
      _osMajorVersion = info.MajorVersion;
      _osMinorVersion = info.MinorVersion;
      _buildNumber = info.BuildNumber;
      _osCsdVersion = info.CSDVersion;
    }

    private void InitOsVersionInfoEx()
    {
      // A fresh instance is needed because its constructor sets the larger size that requests the
      // extended layout.
      OSVERSIONINFOEX info = new OSVERSIONINFOEX();

      if (!NativeMethods.GetVersionEx(info))
      {
        var errorCode = Marshal.GetLastWin32Error();
        throw new InvalidOperationException("Failed to get OSVersionInfoEx. Error = 0x" + errorCode.ToString("X8", CultureInfo.CurrentCulture));
      }

      _osPlatformId = GetOsPlatformId(info.PlatformId);
      _osMajorVersion = info.MajorVersion;
      _osMinorVersion = info.MinorVersion;
      _buildNumber = info.BuildNumber;
      _osCsdVersion = info.CSDVersion;
      // See GetOSSuiteFlags for how the mask becomes a WinSuite.
      _osSuiteFlags = GetOSSuiteFlags(info.SuiteMask);
      _osSuiteMask = info.SuiteMask;
      // Throws if the product type byte is not 1, 2 or 3, which aborts the constructor.
      _osProductType = GetOSProductType(info.ProductType);
      _osMajorService = info.ServicePackMajor;
      _osMinorService = info.ServicePackMinor;
      _osReserved = info.Reserved;

      // Set last, so it becomes true only once every extended field above has been copied without
      // an exception.
      _flagHasExtended = true;
    }

    /// <summary>
    /// Maps 0 to 3 onto the WinVersion platforms; any other value throws InvalidOperationException
    /// and construction fails.
    /// </summary>
    private static WinVersion.Platform GetOsPlatformId(int platformId)
    {
      switch (platformId)
      {
        case VerPlatformId.Win32s:
          return WinVersion.Platform.Win32S;
        case VerPlatformId.Win32Windows:
          return WinVersion.Platform.Win32Windows;
        case VerPlatformId.Win32NT:
          return WinVersion.Platform.Win32Nt;
        case VerPlatformId.WinCE:
          return WinVersion.Platform.WinCe;
        default:
          throw new InvalidOperationException("Invalid PlatformId: " + platformId);
      }
    }

    private static WinSuite GetOSSuiteFlags(ushort suiteMask)
    {
      // The ushort widens to int and goes through WinSuite's implicit conversion, which is a
      // dictionary lookup. Only a mask equal to exactly one registered value yields an instance:
      // 0x0002 gives Enterprise, while 0 or a combination such as 0x0110 (Terminal plus
      // SingleUserTS) gives null.
      return (WinSuite)suiteMask;
    }

    private static WinVersion.Product GetOSProductType(byte productType)
    {
      switch (productType)
      {
        case VerProductType.VER_NT_WORKSTATION:
          return WinVersion.Product.Workstation;
        case VerProductType.VER_NT_DOMAIN_CONTROLLER:
          return WinVersion.Product.DomainController;
        case VerProductType.VER_NT_SERVER:
          return WinVersion.Product.Server;
        default:
          throw new InvalidOperationException("Invalid ProductType: " + productType);
      }
    }

    /// <remarks>
    /// http://msdn.microsoft.com/library/default.asp?url=/library/en-us/sysinfo/base/getnativesysteminfo.asp
    /// </remarks>
    private void InitArchitecture()
    {
      // GetSystemInfo describes the system as the calling process sees it, so a 32-bit process on
      // 64-bit Windows reports INTEL here and gets x86.
      SYSTEM_INFO info = new SYSTEM_INFO();
      NativeMethods.GetSystemInfo(ref info);

      switch (info.uProcessorInfo.wProcessorArchitecture)
      {
        // Only INTEL maps to x86, and AMD64 and IA64 both map to x64. ARM and every other code
        // throw ApplicationException, which propagates out of the constructor.
        case OsVersionInfo.VerArchitecture.INTEL:
          _osArchitecture = WinVersion.Architecture.x86;
          break;
        case OsVersionInfo.VerArchitecture.AMD64:
        case OsVersionInfo.VerArchitecture.IA64:
          _osArchitecture = WinVersion.Architecture.x64;
          break;
        default:
          throw new ApplicationException("Unknown architecture: " + info.uProcessorInfo.wProcessorArchitecture);
      }
    }
  }
}
