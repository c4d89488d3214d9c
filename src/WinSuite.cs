/*
 * Maps suite-mask bit values to named WinSuite objects, so a numeric mask from the system can be
 * turned into an object and back. Each static instance registers itself in the Product dictionary
 * under its value as the class initializes. The two implicit conversions read that table and the
 * Index property. The nested OsSuites enumeration lists similar flags as a [Flags] enum but is not
 * linked to the dictionary.
 */
using System;
using System.Collections.Generic;

namespace WindowsInfo
{
  public class WinSuite
  {
    #region Public Fields
    /// <summary>
    /// Must stay above the instances, which add themselves to it during static initialization. Each
    /// value may appear only once; otherwise Dictionary.Add throws and the type fails to
    /// initialize.
    /// </summary>
    public static readonly IDictionary<int, WinSuite> Product = new Dictionary<int, WinSuite>();

    public static readonly WinSuite SmallBusiness = new WinSuite(1, "Small Business");
    public static readonly WinSuite Enterprise = new WinSuite(2, "Enterprise");

    public static readonly WinSuite BackOffice = new WinSuite(4, "Back Office");
    public static readonly WinSuite Terminal = new WinSuite(16, "Terminal");
    public static readonly WinSuite SmallBusinessRestricted = new WinSuite(32, "Small Business Restricted");
    public static readonly WinSuite EmbeddedNt = new WinSuite(64, "Embedded NT");
    public static readonly WinSuite DataCenter = new WinSuite(128, "Data Center");
    public static readonly WinSuite ServerTerminalSingleUser = new WinSuite(256, "Single User Terminal Server");
    public static readonly WinSuite Personal = new WinSuite(512, "Personal");
    public static readonly WinSuite Blade = new WinSuite(1024, "Blade");
    /// <summary>
    /// Every registered value is a single bit, so a lookup succeeds only for a one-bit mask, and
    /// combined masks have no entry.
    /// </summary>
    public static readonly WinSuite ServerStorage = new WinSuite(8192, "Storage Server");
    public static readonly WinSuite ServerCluster = new WinSuite(16384, "Compute Cluster Server");
    public static readonly WinSuite ServerHome = new WinSuite(32768, "Windows Home Server");

    protected int _index = 0;
    #endregion // Public Fields

    #region Internal Fields    
    protected string Name = null;
    #endregion // Internal Fields

    [Flags]
    public enum OsSuites
    {
      /// <summary>
      /// No Enum.
      /// </summary>
      None = 0,

      /// <summary>
      /// Microsoft Small Business Server was once installed on the system, but may have been upgraded to another version of Windows.
      /// </summary>
      SmallBusiness = 0x00000001,

      /// <summary>
      /// Windows Server 2008 Enterprise, Windows Server 2003, Enterprise Edition, or Windows 2000 Advanced Server is installed.
      /// </summary>
      Enterprise = 0x00000002,

      /// <summary>
      /// Microsoft BackOffice components are installed.
      /// </summary>
      BackOffice = 0x00000004,

      /// <summary>
      /// Windows Server 2003 "R2" is installed.
      /// </summary>
      Communications = 0x00000008,


      /// <summary>
      /// Terminal Services is installed. This value is always set.
      /// If VER_SUITE_TERMINAL is set but VER_SUITE_SINGLEUSERTS is not set, the system is running in application server mode.
      /// </summary>
      Terminal = 0x00000010,

      /// <summary>
      /// Microsoft Small Business Server is installed with the restrictive client license in force.
      /// </summary>
      SmallBusinessRestricted = 0x00000020,

      /// <summary>
      /// Windows XP Embedded is installed.
      /// </summary>
      EmbeddedNT = 0x00000040,

      /// <summary>
      /// Windows Server 2008 Datacenter, Windows Server 2003, Datacenter Edition, or Windows 2000 Datacenter Server is installed.
      /// </summary>
      Datacenter = 0x00000080,


      /// <summary>
      /// Remote Desktop is supported, but only one interactive session is supported. This value is set unless the system is running in application server mode.
      /// </summary>
      SingleUserTS = 0x00000100,

      /// <summary>
      /// Windows XP Personal is installed.
      /// </summary>
      Personal = 0x00000200,

      /// <summary>
      /// Windows Server 2003, Web Edition is installed.
      /// </summary>
      Blade = 0x00000400,

      /// <summary>
      /// Windows XP Embedded is installed, but the unrestricted license is not.
      /// </summary>
      EmbeddedRestricted = 0x00000800,

      /// <summary>
      /// Storage Server Product.
      /// </summary>
      StorageServer = 0x00002000,

      /// <summary>
      /// Windows Home Server suite.
      /// </summary>
      WhServer = 0x00008000
    }
    #region Constructors
    /// <summary>
    /// Registers the instance under its value, so a value that is already registered makes it
    /// throw.
    /// </summary>
    protected WinSuite(int index, string name)
    {
      this.Index = index;
      this.Name = name;

      Product.Add(index, this);
    }

    /// <summary>
    /// Makes an unregistered instance with Index 0 named "Undefined". Because 0 has no dictionary
    /// entry, converting 0 gives null, not this object.
    /// </summary>
    protected WinSuite()
    {
      this.Index = 0;
      this.Name = "Undefined";
    }

    #endregion // Constructors

    #region Properties
    public int Index { get; set; }
    #endregion // Properties

    #region Methods
    public override string ToString()
    {
      return this.Name;
    }
    #endregion // Methods

    #region Overloaded Operators
    /// <summary>
    /// Returns the Index, or -1 for null. Since -1 has every bit set, a null suite in a bitwise AND
    /// test keeps all of the other operand's bits.
    /// </summary>
    public static implicit operator int(WinSuite suite)
    {
      return suite != null ? suite.Index : -1;
    }

    /// <summary>
    /// Dictionary lookup: 2 gives Enterprise, while 3 (Small Business plus Enterprise) or any other
    /// unregistered value gives null.
    /// </summary>
    public static implicit operator WinSuite(int index)
    {
      WinSuite suite;
      Product.TryGetValue(index, out suite);
      return suite;
    }

    #endregion // Overloaded Operators

  }
}
