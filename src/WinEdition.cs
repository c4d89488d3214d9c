/*
 * Maps numeric Windows edition codes to named WinEdition objects and chooses the edition for a
 * given version. Each static instance registers itself in the Edition dictionary under its code
 * when the class initializes, so the implicit conversion from int is a lookup in that table. For
 * major versions 4 and 5, Get combines the product type with suite-mask bits. For 6 and 10 it asks
 * the system through GetProductInfo and converts the returned code. Unresolved cases return an
 * unregistered "Undefined" instance, and an unknown code from GetProductInfo returns null.
 */
using System;
using System.Collections.Generic;
namespace WindowsInfo
{
  public class WinEdition
  {
    #region Public Fields
    /// <summary>
    /// Declared before the instances so it already exists when their constructors add themselves.
    /// If it were moved below them, the first Add would run on a null dictionary and class
    /// initialization would fail.
    /// </summary>
    public static readonly IDictionary<int, WinEdition> Edition = new Dictionary<int, WinEdition>();

    /// <summary>
    /// Every instance registers under its code, so codes must be unique; a repeated code makes
    /// Dictionary.Add throw during static initialization and the type becomes unusable. Negative
    /// codes mark the legacy editions that Get picks for versions 4 and 5, which never come from
    /// GetProductInfo.
    /// </summary>
    public static readonly WinEdition Professional = new WinEdition(48, "Professional");
    public static readonly WinEdition Home = new WinEdition(-2, "Home (legacy)");
    public static readonly WinEdition Server = new WinEdition(-4, "Server (legacy)");
    public static readonly WinEdition Workstation = new WinEdition(-1, "Workstation (legacy)");
    public static readonly WinEdition SeverAdvanced = new WinEdition(-3, "Advanced Server (legacy)");
    public static readonly WinEdition ServerDataCenter = new WinEdition(8, "Data Center Server");
    public static readonly WinEdition ServerEnterprise = new WinEdition(10, "Enterprise Server");
    public static readonly WinEdition ServerStandard = new WinEdition(7, "Standard Server");
    /// <summary>
    /// Code 0 is registered here, unlike the instance made by the parameterless constructor, so
    /// converting 0 gives this object.
    /// </summary>
    public static readonly WinEdition Undefined = new WinEdition(0, "Edition Undefined");

    public static readonly WinEdition Ultimate = new WinEdition(1, "Ultimate");
    public static readonly WinEdition HomeBasic = new WinEdition(2, "Home Basic");
    public static readonly WinEdition HomePremium = new WinEdition(3, "Home Premium");
    public static readonly WinEdition Enterprise = new WinEdition(4, "Enterprise");
    public static readonly WinEdition BasicN = new WinEdition(5, "Home Basic N");
    public static readonly WinEdition Business = new WinEdition(6, "Business");
    public static readonly WinEdition ServerSmallBusiness = new WinEdition(9, "Small Business Server");
    public static readonly WinEdition StarterEdition = new WinEdition(11, "Starter Edition");
    public static readonly WinEdition ServerDataCenterCore = new WinEdition(12, "Data Center Server Core");
    public static readonly WinEdition ServerStandardCore = new WinEdition(13, "Standard Server Core");
    public static readonly WinEdition ServerEnterpriseCore = new WinEdition(14, "Enterprise Server Core");
    public static readonly WinEdition ServerEnterpriseIa64 = new WinEdition(15, "Enterprise Server IA64");
    public static readonly WinEdition BusinessN = new WinEdition(16, "Business N");
    public static readonly WinEdition ServerWeb = new WinEdition(17, "Web Server");
    public static readonly WinEdition ServerCluster = new WinEdition(18, "HPC Edition (Cluster Server)");
    public static readonly WinEdition ServerHome = new WinEdition(19, "Home Server/Storage Server 2008 R2 Essentials");
    public static readonly WinEdition ServerStorageExpress = new WinEdition(20, "Storage Server Express");
    public static readonly WinEdition ServerStorageStandard = new WinEdition(21, "Storage Server Standard");
    public static readonly WinEdition ServerStorageWorkgroup = new WinEdition(22, "Storage Server Workgroup");
    public static readonly WinEdition ServerStorageEnterprise = new WinEdition(23, "Storage Server Enterprise");
    public static readonly WinEdition Server4SmallBusiness = new WinEdition(24, "Server For Small Business");
    public static readonly WinEdition ServerSmallBusinessPrem = new WinEdition(25, "Server Small Business Premium");
    public static readonly WinEdition HomePremiumN = new WinEdition(26, "Home Premium N");
    public static readonly WinEdition EnterpriseN = new WinEdition(27, "Enterprise N");
    public static readonly WinEdition UltimateN = new WinEdition(28, "Ultimate N");
    public static readonly WinEdition ServerWebCore = new WinEdition(29, "Web Server Core");
    public static readonly WinEdition ServerMedBizManagement = new WinEdition(30, "Medium Business Management Server");
    public static readonly WinEdition ServerMedBizSecurity = new WinEdition(31, "Medium Business Security Server");
    public static readonly WinEdition ServerMedBizMessaging = new WinEdition(32, "Medium Business Messaging Server");
    public static readonly WinEdition ServerFoundation = new WinEdition(33, "Server Foundation");
    public static readonly WinEdition ServerHomePremium = new WinEdition(34, "Home Server 2011");
    public static readonly WinEdition ServerSmallBusinessV = new WinEdition(35, "Small Business Server Virtual");
    public static readonly WinEdition ServerStandardV = new WinEdition(36, "Standard Server Virtual");
    public static readonly WinEdition DataCenterV = new WinEdition(37, "Server Datacenter without Hyper-V (full installation)");
    public static readonly WinEdition ServerEnterpriseV = new WinEdition(38, "Enterprise Server Virtual");
    public static readonly WinEdition DataCenterCoreV = new WinEdition(39, "Server Datacenter without Hyper-V (core installation)");
    public static readonly WinEdition ServerStandardCoreV = new WinEdition(40, "Standard Server Core Virtual");
    public static readonly WinEdition ServerEnterpriseCoreV = new WinEdition(41, "Enterprise Server Core Virtual");
    public static readonly WinEdition HyperV = new WinEdition(42, "Hyper-V Server");
    public static readonly WinEdition StorageExpressCore = new WinEdition(43, "Storage Server Express (core installation)");
    public static readonly WinEdition StorageStandardCore = new WinEdition(44, "Storage Server Standard (core installation)");
    public static readonly WinEdition StorageWkGrpCore = new WinEdition(45, "Storage Server Workgroup (core installation)");
    public static readonly WinEdition StorageEnterpriseCore = new WinEdition(46, "Storage Server Enterprise (core installation)");
    public static readonly WinEdition StarterN = new WinEdition(47, "Starter N");
    public static readonly WinEdition ProfessionalN = new WinEdition(49, "Professional N");
    public static readonly WinEdition SolutionServer = new WinEdition(50, "Small Business Server 2011 Essentials");
    public static readonly WinEdition SolutionServerSb = new WinEdition(51, "Server For SB Solutions");
    public static readonly WinEdition SolutionServerPremium = new WinEdition(52, "Server Solutions Premium");
    public static readonly WinEdition SolutionServerPremiumCore = new WinEdition(53, "Server Solutions Premium (core installation)");
    /// <summary>
    /// Codes 54 and 55 share display text but remain separate dictionary keys.
    /// </summary>
    public static readonly WinEdition SB_SOLUTION_SERVER_EM = new WinEdition(54, "Server For SB Solutions EM");
    public static readonly WinEdition SERVER_FOR_SB_SOLUTIONS_EM = new WinEdition(55, "Server For SB Solutions EM");
    public static readonly WinEdition EmbeddedServer = new WinEdition(56, "MultiPoint Server");
    public static readonly WinEdition EssentialBizServerMgmt = new WinEdition(59, "Server Essential Solution Management");
    public static readonly WinEdition EssentialBizAddl = new WinEdition(60, "Server Essential Solution Additional");
    public static readonly WinEdition EssentialBizServerMgmtSvc = new WinEdition(61, "Server Essential Solution Management SVC");
    public static readonly WinEdition EssentialBizAddlSvc = new WinEdition(62, "Server Essential Solution Additional SVC");
    public static readonly WinEdition ServerSbPremiumCore = new WinEdition(63, "Small Business Server Premium (core installation)");
    public static readonly WinEdition ServerCoreV = new WinEdition(64, "Server Core V");    
    public static readonly WinEdition StarterE = new WinEdition(66, "Starter E (not supported)");
    public static readonly WinEdition HomePremiumEdition = new WinEdition(68, "Home Premium E (not supported)");
    public static readonly WinEdition ProfessionalE = new WinEdition(69, "Professional E");
    public static readonly WinEdition UltimateE = new WinEdition(71, "Ultimate E (not supported)");
    public static readonly WinEdition MultipointStandard = new WinEdition(76, "MultiPoint Server Standard (full installation)");
    public static readonly WinEdition MultipointPremium = new WinEdition(77, "MultiPoint Server Premium (full installation)");
    public static readonly WinEdition ServerStandardEval = new WinEdition(79, "Server Standard (evaluation installation)");
    public static readonly WinEdition DataCenterEval = new WinEdition(80, "Server Datacenter (evaluation)");
    public static readonly WinEdition StorageWkGrpEval = new WinEdition(95, "Storage Server Workgroup (evaluation installation)");
    public static readonly WinEdition StorageServerEval = new WinEdition(96, "Storage Server Standard (evaluation installation)");
    public static readonly WinEdition CoreN = new WinEdition(98, "Home Core N");
    public static readonly WinEdition CoreCountry = new WinEdition(99, "Home China");
    public static readonly WinEdition CoreSingleLanguage = new WinEdition(100, "Home Single Language");
    public static readonly WinEdition Core = new WinEdition(101, "Home Core");
    public static readonly WinEdition ProfessionalWmc = new WinEdition(103, "Professional with Media Center");
    public static readonly WinEdition MobileCore = new WinEdition(104, "Mobile");
    public static readonly WinEdition Education = new WinEdition(121, "Education");
    public static readonly WinEdition EducationN = new WinEdition(122, "Education N");
    public static readonly WinEdition IoTCore = new WinEdition(123, "IoT Core Commercial");
    public static readonly WinEdition EnterpriseE = new WinEdition(70, "Enterprise E");
    public static readonly WinEdition EnterpriseEval = new WinEdition(72, "Enterprise (evaluation)");
    public static readonly WinEdition EnterpriseNEval = new WinEdition(84, "Enterprise N (evaluation)");
    public static readonly WinEdition EnterpriseS = new WinEdition(125, "Enterprise LTSB 2015");
    public static readonly WinEdition EnterpriseSn = new WinEdition(130, "Enterprise LTSB 2015 N");
    public static readonly WinEdition MobileEnterprise = new WinEdition(133, "Mobile Enterprise");
    public static readonly WinEdition ProWorkstation = new WinEdition(161, "Pro for Workstations");
    public static readonly WinEdition ProWorkstationN = new WinEdition(162, "Pro for Workstations N");
    public static readonly WinEdition Cloud = new WinEdition(178, "S (Cloud)");
    public static readonly WinEdition CloudN = new WinEdition(179, "S (Cloud) N");

    protected int _index = 0;
    #endregion // Public Fields

    #region Internal Fields
    /// <summary>
    /// Null only when a caller passes null, in which case ToString falls back to an empty string.
    /// </summary>
    protected string Name = null;
    #endregion // Internal Fields


    #region Constructors
    /// <summary>
    /// Product type codes compared against the product argument of Get. Type 2 matches neither, so
    /// for versions 4 and 5 it leaves the undefined result.
    /// </summary>
    const int VER_NT_WORKSTATION = 1;
    const int VER_NT_SERVER = 3;
    /// <summary>
    /// Registers the new instance in Edition, so each code can be used once. A derived class
    /// calling this with an existing code throws.
    /// </summary>
    protected WinEdition(int index, string name)
    {
      this.Index = index;
      this.Name = name;

      Edition.Add(index, this);
    }

    /// <summary>
    /// Creates an unregistered placeholder with Index 0 and the name "Undefined"; Get returns it
    /// when no rule applies.
    /// </summary>
    protected WinEdition()
    {
      this.Index = 0;
      this.Name = "Undefined";
    }
    #endregion // Constructors

    #region Properties
    /// <summary>
    /// Holds the edition code that is also this instance's key in Edition; changing it later does
    /// not move the dictionary entry.
    /// </summary>
    public int Index { get; set; }
    #endregion // Properties

    #region Methods
    public override string ToString()
    {
      return this.Name ?? String.Empty;
    }
    #endregion // Methods

    #region Overloaded Operators
    /// <summary>
    /// Looks up the code in Edition. For a code with no entry, for example 57, TryGetValue leaves
    /// the variable null, so the conversion yields null rather than throwing.
    /// </summary>
    public static implicit operator WinEdition(int index)
    {
      WinEdition edition;
      Edition.TryGetValue(index, out edition);
      return edition;
    }

    /// <summary>
    /// Unpacks the WinVersion values and passes them, as int, to the numeric overload.
    /// </summary>
    public static WinEdition Get(WinVersion wv)
    {
      Console.WriteLine("Major:{0}   Minor:{1}   Product:{2}", wv.OsMajorVersion, wv.OsMinorVersion, wv.OsProduct);
      return Get(wv.OsMajorVersion,  wv.OsMinorVersion, wv.OsMajorService, wv.OsMinorService, (int)wv.OsProduct, wv.OsSuiteMask);
    }

    /// <summary>
    /// Starts from the unregistered placeholder, so unmatched cases return "Undefined". These are
    /// major values other than 4, 5, 6 and 10, a product type that matches neither rule, or a
    /// failing GetProductInfo. For example, major 5, minor 2 and product 3 with the Enterprise bit
    /// 2 set in the mask gives ServerEnterprise.
    /// </summary>
    public static WinEdition Get(int major, int minor, int spMajor, int spMinor, int product, int suiteMask)
    {
      Console.WriteLine("Major:{0}   Minor:{1}   Product:{2}", major, minor, product);
      var result = new WinEdition();
      if (major == 4)
      {
        if (product == VER_NT_WORKSTATION)
        {
          result = Workstation;
        }
        else if (product == VER_NT_SERVER)
        {
          // WinSuite values convert to their Index through the implicit int operator, so each test
          // checks one bit of suiteMask; Enterprise, for example, is bit value 2.
          result = (((suiteMask & (int)WinSuite.Enterprise) != 0)) ? ServerEnterprise : ServerStandard;
        }
      }
      else if (major == 5)
      {
        if (product == VER_NT_WORKSTATION)
        {
          // Version 5 workstations: the Personal bit 512 selects Home, and its absence selects
          // Professional.
          result = ((suiteMask & (int)WinSuite.Personal) != 0) ? Home : Professional;
        }
        else if (product == VER_NT_SERVER)
        {
          // Minor 0 uses the older names (Data Center, Advanced Server or plain Server), while
          // later minors use the Data Center, Enterprise, Web and Standard names. The DataCenter
          // bit is checked first, so a mask carrying both the DataCenter and Enterprise bits
          // reports data center.
          if (minor == 0)
          {
            if ((suiteMask & (int)WinSuite.DataCenter) != 0)
            {
              result = ServerDataCenter;
            }
            else if ((suiteMask & (int)WinSuite.Enterprise) != 0)
            {
              result = SeverAdvanced;
            }
            else
            {
              result = Server;
            }
          }
          else
          {
            if ((suiteMask & (int)WinSuite.DataCenter) != 0)
            {
              result = ServerDataCenter;
            }
            else if ((suiteMask & (int)WinSuite.Enterprise) != 0)
            {
              result = ServerEnterprise;
            }
            else if ((suiteMask & (int)WinSuite.Blade) != 0)
            {
              // The Blade bit 1024 selects the web edition.
              result = ServerWeb;
            }
            else
            {
              result = ServerStandard;
            }

          }
        }

      }
      else if (major == 6)
      {
        int num = 0;
        // Versions 6 and 10 rely on the system's product code instead of suite bits.
        // GetProductInfo takes the service pack numbers as input, so they are passed through.
        if (OsVersionInfo.NativeMethods.GetProductInfo(major, minor, spMajor, spMinor, out num))
        {
          // Goes through the implicit conversion, so a code missing from the table, such as a gap
          // like 57 or anything above 179, makes the result null.
          result = num;
        }
      }
      else if (major == 10)
      {
        int num = 0;
        if (OsVersionInfo.NativeMethods.GetProductInfo(major, minor, spMajor, spMinor, out num))
        {
          result = num;
        }
        // Prints through ToString, and a null result prints as empty text.
        Console.WriteLine("Edition Int: {0}", result);
      }
      return result;
    }
    #endregion // Overloaded Operators
  }
}
