/*
 * Maps the version numbers reported by OsVersionInfo.Current onto one of a fixed set of named
 * Windows releases. Each release is a static instance that registers itself in the Version
 * dictionary by index when the class initialises. Discover picks a test by major version, and that
 * test chooses an instance by minor version, product type and suite. The test then copies the raw
 * values into the instance with CopyToMe and sets its edition from WinEdition.Get. Because the
 * chosen instance is shared, each discovery overwrites the fields that every holder of that
 * instance sees.
 */
using System;
using System.Collections.Generic;

namespace WindowsInfo
{
    public class WinVersion
    {
        public enum Platform
        {
            Win32S = 0, // Win32s on Windows 3.1. 
            Win32Windows = 1, // Win32 on Windows 95, 98 or ME. 
            Win32Nt = 2, // Win32 on Windows NT. Windows Server 2003, Windows XP, Windows 2000, and Windows NT 4.0. 
            WinCe = 3 // Win32 on Windows CE. 
        }

        /// <summary>
        /// Invalid is zero, so a product field that is never filled in reads as Invalid.
        /// </summary>
        public enum Product
        {
            Invalid = 0,
            Workstation = 1,//  VER_NT_WORKSTATION
            DomainController = 2,//  VER_NT_DOMAIN_CONTROLLER
            Server = 3 //  VER_NT_SERVER
        }

        /// <summary>
        /// x64 is zero, so an Architecture left at its default, as in a WinVersion made by the
        /// public constructor, reads as x64 rather than unknown.
        /// </summary>
        public enum Architecture
        {
            x64 = 0,
            x86 = 1
        }

        /// <summary>
        /// Each minor number pairs with the matching MajorVer entry. Several releases share a pair,
        /// such as 6.1 for Windows 7 and Server 2008 R2, so the numbers alone cannot tell them
        /// apart and the tests also look at product type or suite.
        /// </summary>
        private static class MinorVer
        {
            public const int Win32s = 0;
            public const int Win95 = 0;
            public const int Win98 = 10;
            public const int WinMe = 90;

            public const int WinNt351 = 51;
            public const int WinNt4 = 00;

            public const int Win2000 = 0;
            public const int WinXp = 1;
            public const int Win2003 = 2;		// These two map to the same version
            public const int Win2003R2 = 2;
            public const int HomeServer = 2;
            public const int WinXPx64 = 2;

            public const int Vista = 0;			// These two map to the same version
            public const int Win2008 = 0;
            public const int Win2008R2 = 1;		// These two map to the same version
            public const int Win7 = 1;
            public const int Win8 = 2;
            public const int Win81 = 3;
            public const int Win2012 = 2;
            public const int Win2012R2 = 3;

        }

        /// <summary>
        /// Every Windows 8 and Server 2012 variant shares major 6 and differs only in minor number
        /// and product type.
        /// </summary>
        private static class MajorVer
        {
            public const int Win32s = 0;
            public const int Win95 = 4;
            public const int Win98 = 4;
            public const int WinMe = 4;

            public const int WinNt351 = 3;
            public const int WinNt4 = 4;

            public const int WinNt5 = 5;

            public const int Win2000 = 5;
            public const int WinXp = 5;
            public const int Win2003 = 5;
            public const int Win2003R2 = 5;
            public const int HomeServer = 5;
            public const int WinXPx64 = 5;

            public const int Vista = 6;
            public const int Win2008 = 6;
            public const int Win2008R2 = 6;
            public const int Win7 = 6;

            public const int Win8 = 6;
            public const int Win81 = 6;
            public const int Win2012 = 6;
            public const int Win2012R2 = 6;

        }

        /// <summary>
        /// Registry of every named release by Index, filled by the protected constructor. Static
        /// fields initialise in textual order, so moving this below the instances would leave it
        /// null when the first constructor calls Add.
        /// </summary>
        public static readonly IDictionary<int, WinVersion> Version = new Dictionary<int, WinVersion>();

        /// <summary>
        /// Indexes must be unique, because Dictionary.Add throws on a repeated key and that would
        /// fail the whole type initialisation. Index 12 is not assigned, so a lookup of 12 gives
        /// null.
        /// </summary>
        public static readonly WinVersion  Win32 = new WinVersion (1, "Windows 32s");
        public static readonly WinVersion Win95 = new WinVersion(2, "Windows 95");
        public static readonly WinVersion Win98 = new WinVersion(3, "Windows 98");
        public static readonly WinVersion WinMe = new WinVersion(4, "Windows ME");
        public static readonly WinVersion WinNt351 = new WinVersion(5, "Windows NT 3.51");
        public static readonly WinVersion WinNt4 = new WinVersion(6, "Windows NT 4.0");
        public static readonly WinVersion Win2000 = new WinVersion(7, "Windows 2000");
        public static readonly WinVersion WinXp = new WinVersion(8, "Windows XP");
        public static readonly WinVersion Win2003 = new WinVersion(9, "Windows 2003");
        public static readonly WinVersion Win2003R2 = new WinVersion(10, "Windows 2003 R2");
        public static readonly WinVersion WinXPx64 = new WinVersion(11, "Windows XP x64");

        public static readonly WinVersion WinHomeServer = new WinVersion(13, "Windows Home Server");
        public static readonly WinVersion Vista = new WinVersion(14, "Windows Vista");
        public static readonly WinVersion Win2008 = new WinVersion(15, "Windows Server 2008");
        public static readonly WinVersion Win2008R2 = new WinVersion(16, "Windows Server 2008 R2");
        public static readonly WinVersion Win7 = new WinVersion(17, "Windows 7");
        public static readonly WinVersion Win8 = new WinVersion(18, "Windows 8");
        public static readonly WinVersion Win81 = new WinVersion(19, "Windows 8.1");
        public static readonly WinVersion Win2012 = new WinVersion(20, "Windows Server 2012");
        public static readonly WinVersion Win2012R2 = new WinVersion(21, "Windows Server 2012 R2");
        public static readonly WinVersion Win10 = new WinVersion(22, "Windows 10");
        public static readonly WinVersion Win2016 = new WinVersion(23, "Windows Server 2016");

        public int Index { get; set; }

        protected int _index;

        private WinVersion.Platform _osPlatformId;
        private WinSuite _osSuiteFlags;
        private ushort _osSuiteMask;
        private WinVersion.Product _osProductType;
        private WinVersion.Architecture _osArchitecture;
        private WinEdition _osEdition;

        private int _osMajorVersion;
        private int _osMinorVersion;

        private short _osMajorService;
        private short _osMinorService;
        private int _buildNumber;

        private byte _osReserved;

        private bool _flagHasExtended;
        private string _osCsdVersion = string.Empty;
        protected string Name;
        protected OsVersionInfo OsVersion;

        /// <summary>
        /// Used only by the static release instances. Registering in Version here is what lets the
        /// implicit int conversion find them.
        /// </summary>
        protected WinVersion(int idx, string name)
        {
            Index = idx;
            Name = name;
            Version.Add(idx, this);
        }

        /// <summary>
        /// Builds the Undefined result that Discover returns when no test matches. It has Index 0
        /// and is not registered, so converting 0 gives null, not this object.
        /// </summary>
        public WinVersion()
        {
            Index = 0;
            Name = "Undefined";
        }

        public bool FlagHasExtended
        {
            get { return _flagHasExtended; }
            set { _flagHasExtended = value; }
        }

        public string OsCsdVersion
        {
            // A null stored by CopyToMe reads back as No Value, while an empty string is returned
            // unchanged.
            get { return _osCsdVersion ?? "No Value"; }
            set { _osCsdVersion = value; }
        }

        public byte OsReserved
        {
            get { return _osReserved; }
            set { _osReserved = value; }
        }

        public int BuildNumber
        {
            get { return _buildNumber; }
            set { _buildNumber = value; }
        }

        /// <summary>
        /// Read-only here; the value is only set by CopyToMe.
        /// </summary>
        public short OsMinorService
        {
            get { return _osMinorService; }
        }

        public short OsMajorService
        {
            get { return _osMajorService; }
            set { _osMajorService = value; }
        }

        public WinVersion.Platform OsPlatform
        {
            get { return _osPlatformId; }
            set { _osPlatformId = value; }
        }

        public WinVersion.Product OsProduct
        {
            get { return _osProductType; }
            set { _osProductType = value; }
        }

        /// <summary>
        /// Read-only like OsMinorService; CopyToMe is the only writer of the suite flags.
        /// </summary>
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
            set { _osArchitecture = value; }
        }

        public int OsMajorVersion
        {
            get { return _osMajorVersion; }
            set { _osMajorVersion = value; }
        }

        public int OsMinorVersion
        {
            get { return _osMinorVersion; }
            set { _osMinorVersion = value; }
        }

        public WinEdition OsEdition
        {
            get { return _osEdition; }
            set { _osEdition = value; }
        }

        /// <summary>
        /// Looks the index up in Version, and TryGetValue leaves v at null for an unknown index. So
        /// WinVersion v = 14 gives Vista, while 0 or 12 gives null rather than throwing.
        /// </summary>
        public static implicit operator WinVersion(int index)
        {
            WinVersion v;

            Version.TryGetValue(index, out v);
            return v;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// The suite is argument 7 but appears in brackets after the edition. For Windows 7 with
        /// service pack 1.0, version 6.1 and build 7601, this gives the name, the edition, the
        /// bracketed suite, then Service Pack 1.0 Ver 6.1.7601 with a trailing space. Edition and
        /// suite are formatted through their ToString.
        /// </summary>
        public string FullName()
        {
            return string.Format("{0} {1} [{7}] Service Pack {2}.{3} Ver {4}.{5}.{6} ",
                                 Name,
                                 OsEdition,
                                 OsMajorService,
                                 OsMinorService,
                                 OsMajorVersion,
                                 OsMinorVersion,
                                 BuildNumber,
                                 OsSuite);
        }

        /// <summary>
        /// Uses the same format string as FullName, so a change to one must be made in both for
        /// them to keep matching.
        /// </summary>
        public string FullOsName
        {
            get
            {
                return string.Format("{0} {1} [{7}] Service Pack {2}.{3} Ver {4}.{5}.{6} ",
                                     Name,
                                     OsEdition,
                                     OsMajorService,
                                     OsMinorService,
                                     OsMajorVersion,
                                     OsMinorVersion,
                                     BuildNumber,
                                     OsSuite);
            }
        }

        public static WinVersion Discover()
        {
            OsVersionInfo osVers;

            osVers = new OsVersionInfo();
            osVers = OsVersionInfo.Current;

            var os = new WinVersion();

            // The four checks test exclusive major values, so at most one runs. A major of 7, 8, 9
            // or above 10 matches none, and the Undefined object is returned. For example, major 6
            // and minor 1 on a workstation goes to TestOsVersion6 and yields Win7.
            if (osVers.OsMajorVersion == 10)
            {
                os = TestOsVersion10(osVers);
            }

            if (osVers.OsMajorVersion == MajorVer.Vista)
            {
                os = TestOsVersion6(osVers);
            }

            if (osVers.OsMajorVersion == MajorVer.WinNt5)
            {
                os = TestOsVersion5(osVers);
            }

            if (osVers.OsMajorVersion <= MajorVer.WinNt4)
            {
                os = TestLegacy(osVers);
            }

            return os;
        }

        /// <summary>
        /// A Win32Nt platform maps to NT 4.0, or to NT 3.51 for major 3. Every other platform,
        /// including Win32s and CE, gives Win32s for major 3 and is otherwise split by minor
        /// number. For example, a Win32Windows report of 4.10 gives Windows 98, while a minor such
        /// as 5 throws InvalidOperationException.
        /// </summary>
        public static WinVersion TestLegacy(OsVersionInfo o)
        {
            WinVersion v;

            if (o.OsPlatform == WinVersion.Platform.Win32Nt)
            {
                v = (o.OsMajorVersion == MajorVer.WinNt351) ? WinNt351 : WinNt4;
            }
            else
            {
                if (o.OsMajorVersion == 3)
                {
                    v = Win32;
                }
                else
                {
                    switch (o.OsMinorVersion)
                    {
                        case MinorVer.Win95:
                            v = Win95;
                            break;
                        case MinorVer.Win98:
                            v = Win98;
                            break;
                        case MinorVer.WinMe:
                            v = WinMe;
                            break;
                        default:
                            throw new InvalidOperationException("Invalid Win32Windows MinorVersion: " + o.OsMinorVersion);
                    }
                }
            }


            // Copying runs before WinEdition.Get, so the version passed to it already carries this
            // machine's values. Both steps write into the shared static instance, which is then
            // returned.
            v.CopyToMe(o);
            v.OsEdition = WinEdition.Get(v);

            return v;
        }

        /// <summary>
        /// Chooses Win10 for a workstation and Win2016 for any other product type. It then copies
        /// the values and sets the edition in the same order as the other tests.
        /// </summary>
        private static WinVersion TestOsVersion10(OsVersionInfo o)
        {
            WinVersion windowsVersion = (o.OsProduct == Product.Workstation) ? Win10 : Win2016;

            windowsVersion.CopyToMe(o);

            windowsVersion.OsEdition = WinEdition.Get(windowsVersion);

            return windowsVersion;
        }

        private static WinVersion TestOsVersion6(OsVersionInfo o)
        {
            WinVersion v;

            // Minor numbers 0 to 3 each split into a workstation release and a server release, and
            // DomainController and Server both take the server branch. For example, 6.2 on a
            // domain controller gives Server 2012. Any other minor throws.
            switch (o.OsMinorVersion)
            {
                case MinorVer.Vista:
                    if (o.OsProduct == Product.Workstation)
                    {
                        v = Vista;
                    }
                    else
                    {
                        v = Win2008;
                    }
                    break;

                case MinorVer.Win7:

                    if (o.OsProduct == Product.Workstation)
                    {
                        v = Win7;
                    }
                    else
                    {
                        v = Win2008R2;
                    }
                    break;

                case MinorVer.Win8:
                    if (o.OsProduct == Product.Workstation)
                    {
                        v = Win8;
                    }
                    else
                    {
                        v = Win2012;
                    }
                    break;


                case MinorVer.Win81:
                    if (o.OsProduct == Product.Workstation)
                    {
                        v = Win81;
                    }
                    else
                    {
                        v = Win2012R2;
                    }
                    break;

                default:

                    throw new InvalidOperationException("Invalid Win32Windows MinorVersion: " + o.OsMinorVersion);
            }

            v.CopyToMe(o);
            v.OsEdition = WinEdition.Get(v);

            return v;
        }

        public static WinVersion TestOsVersion5(OsVersionInfo o)
        {
            WinVersion v;

            // Minors 0 and 1 map straight to 2000 and XP, whatever the product type.
            switch (o.OsMinorVersion)
            {
                case MinorVer.Win2000:
                    v = Win2000;
                    break;

                case MinorVer.WinXp:
                    v = WinXp;
                    break;

                // Minor 2 is shared by four releases, so the checks run in order. A workstation
                // product gives XP x64, then a suite mask carrying the ServerHome bit gives Home
                // Server. Otherwise the system metric for 89 decides: zero gives 2003, and any
                // other value gives 2003 R2.
                case MinorVer.Win2003:
                    if (o.OsProduct == Product.Workstation)
                    {
                        v = WinXPx64;
                    }
                    else if ((o.OsSuiteMask & (int)WinSuite.ServerHome) != 0)
                    {
                        v = WinHomeServer;
                    }
                    else if (OsVersionInfo.GetSystemMetrics(89) == 0)
                    {
                        v = Win2003;
                    }
                    else
                    {
                        v = Win2003R2;
                    }
                    break;

                default:

                    throw new InvalidOperationException("Invalid Win32Windows MinorVersion: " + o.OsMinorVersion);
            }

            v.CopyToMe(o);
            v.OsEdition = WinEdition.Get(v);

            return v;
        }

        /// <summary>
        /// Copies every raw field except the edition, which callers set afterwards. Because the
        /// targets are shared static instances, a later call replaces values that an earlier caller
        /// may still be reading.
        /// </summary>
        public void CopyToMe(OsVersionInfo o)
        {
            _osArchitecture = o.OsArchitecture;
            _osCsdVersion = o.OsCsdVersion;
            _osMajorService = o.OsMajorService;
            _osMajorVersion = o.OsMajorVersion;
            _osMinorService = o.OsMinorService;
            _osMinorVersion = o.OsMinorVersion;
            _osPlatformId = o.OsPlatform;
            _osProductType = o.OsProduct;
            _osSuiteFlags = o.OsSuite;
            _osSuiteMask = o.OsSuiteMask;
            _buildNumber = o.BuildNumber;
            _osReserved = o.OsReserved;
            _flagHasExtended = o.FlagHasExtended;
        }

        /// <summary>
        /// Returns the raw version data, without the classification or edition lookup that Discover
        /// performs.
        /// </summary>
        public static OsVersionInfo RunningWindowsVersion()
        {
            return OsVersionInfo.Current;
        }
    }
}
