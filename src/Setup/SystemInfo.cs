/*
 * Describes the operating system of a local or remote Windows computer. The constructor pings the
 * machine, reads the Win32_OperatingSystem instance over WMI, derives the architecture and the
 * server or workstation release from the product type and the major.minor version, then resolves
 * the DNS host name. Static helpers list the release names that fall within a version range, and
 * GetHash builds a hex string from a file's MD5 digest. Failures are stored in SystemInfoException
 * rather than thrown, and ToString then shows that error's message.
 */
using FuncLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Setup
{
  [Serializable]
  public class SystemInfo
  {
    #region Enums...
    public enum OSArchitectures
    {
      [Description("32-bit")]
      bit32,
      [Description("64-bit")]
      bit64,
      [Description("Unknown")]
      Unknown,
    }

    /// <summary>
    /// The numbers match the ProductType codes Win32_OperatingSystem reports, which the constructor
    /// casts directly; Unknown = 4 is not one of those codes.
    /// </summary>
    public enum ProductTypes
    {
      [Description("Workstation")]
      Workstation = 1,
      [Description("Domain Controller")]
      DomainController = 2,
      [Description("Server")]
      Server = 3,
      [Description("Unknown")]
      Unknown = 4,
    }

    public enum ServerTypes
    {
      [Description("Windows Server 2008 (version 6.0)")]
      Windows_Server_2008,
      [Description("Windows Server 2008 R2 (version 6.1)")]
      Windows_Server_2008_R2,
      [Description("Windows Server 2012 (version 6.2)")]
      Windows_Server_2012,
      [Description("Windows Server 2012 R2 (version 6.3)")]
      Windows_Server_2012_R2,
      [Description("Unknown")]
      Unknown,
    }

    public enum WorkstationTypes
    {
      [Description("Windows XP (version 5.1)")]
      Windows_XP,
      [Description("Windows XP Professional x64 (version 5.2)")]
      Windows_XP_Professional_x64,
      [Description("Windows Vista (version 6.0)")]
      Windows_Vista,
      [Description("Windows 7 (version 6.1)")]
      Windows_7,
      [Description("Windows 8 (version 6.2)")]
      Windows_8,
      [Description("Windows 8.1 (version 6.3)")]
      Windows_81,
      [Description("Windows 10 (version 10.0)")]
      Windows_10,
      [Description("Unknown")]
      Unknown,
    }
    #endregion

    #region Private fields...
    private readonly String m_ComputerName;
    #endregion

    #region Public fields...
    /// <summary>
    /// Version 0.0 and 99.99 enclose every version tested by GetServerTypesByVersion and
    /// GetWorkstationTypeByVersion.
    /// </summary>
    public static Version MinVersion = new Version(0, 0);
    public static Version MaxVersion = new Version(99, 99);
    #endregion

    #region Public properties...
    public String DNSHostName { get; private set; }
    
    public String Caption { get; private set; }

    public Version Version { get; private set; }

    public ProductTypes ProductType { get; private set; }

    public ServerTypes ServerType { get; private set; }

    public WorkstationTypes WorkstationType { get; private set; }

    public OSArchitectures OSArchitecture { get; private set; }

    public Int32 OSLanguage { get; private set; }

    #region Computed properties...
    public String ComputerName 
    {
      get 
      {
        return m_ComputerName;
      }
    }

    /// <summary>
    /// Checks the current process identity on each read, not ComputerName; a failure replaces any
    /// earlier SystemInfoException and reads as false.
    /// </summary>
    public Boolean IsAdministrator
    {
      get
      {
        try
        {
          WindowsPrincipal aPrincipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
          return aPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch (Exception ex)
        {
          this.SystemInfoException = ex;
          return false;
        }
      }
    }
    #endregion

    public Exception SystemInfoException { get; private set; }
    #endregion

    public SystemInfo(String computerName = null)
    {
      try
      {
        // Defaults are set first so each enum property reads Unknown if a later step throws.
        this.ServerType = ServerTypes.Unknown;
        this.WorkstationType = WorkstationTypes.Unknown;
        this.OSArchitecture = OSArchitectures.Unknown;
        this.ProductType = ProductTypes.Unknown;

        // A null or empty name means the local machine.
        if (String.IsNullOrEmpty(computerName))
        {
          m_ComputerName = Environment.MachineName;
        }
        else
        {
          m_ComputerName = computerName;
        }
        
        // An unreachable computer ends the constructor before any WMI call, and the thrown message
        // replaces any exception PingComputer stored.
        if (this.PingComputer() != IPStatus.Success)
        {
          throw new Exception("Computer '" + m_ComputerName + "' is not reachable.");
        }

        ManagementProvider aMgmtProvider = new ManagementProvider(m_ComputerName, "\\root\\cimv2", null, null);
        // The "=@" path names the single Win32_OperatingSystem instance, so no query is needed.
        ManagementObject aMgmtObject = aMgmtProvider.GetManagementObject(@"\\" + m_ComputerName + @"\root\cimv2:Win32_OperatingSystem=@");

        this.Caption = aMgmtObject.Properties["Caption"].Value.ToString();
        // Version is parsed from text such as "6.1.7601"; GetServerType and GetWorkstationType
        // below depend on it and on ProductType, so both must be set first.
        this.Version = new Version(aMgmtObject.Properties["Version"].Value.ToString());
        this.ProductType = (ProductTypes)Convert.ToInt32(aMgmtObject.Properties["ProductType"].Value);
        this.OSLanguage = Convert.ToInt32(aMgmtObject.Properties["OSLanguage"].Value);
        
        // The "32" test runs first: "64-bit" contains no "32" and falls to the second branch, and
        // a value with neither number stays Unknown.
        if (aMgmtObject.Properties["OSArchitecture"].Value.ToString().Contains("32"))
        {
          this.OSArchitecture = OSArchitectures.bit32;  
        }
        else if (aMgmtObject.Properties["OSArchitecture"].Value.ToString().Contains("64"))
        {
          this.OSArchitecture = OSArchitectures.bit64;
        }
        else
        {
          this.OSArchitecture = OSArchitectures.Unknown;
        }

        this.ServerType = this.GetServerType();
        this.WorkstationType = this.GetWorkstationType();

        // Runs last, so DNSHostName is set only when every OS detail was read.
        this.ResolveIPAddress();
      }
      catch (Exception ex)
      {
        this.SystemInfoException = ex;
      }
    }

    public override string ToString()
    {
      // Any recorded exception wins, including one stored later by IsAdministrator; otherwise the
      // caption is followed by the architecture text, such as "(64-bit)".
      if (this.SystemInfoException != null)
      {
        return this.SystemInfoException.Message;
      }
      else
      {
        return this.Caption + " (" + FLibEnums.GetEnumDescription(this.OSArchitecture) + ")";
      }
    }

    private ServerTypes GetServerType()
    {
      if (this.ProductType != ProductTypes.DomainController && this.ProductType != ProductTypes.Server)
      {
        return ServerTypes.Unknown;
      }

      // Only major and minor count: "6.3.9600" gives key "6.3" and Windows_Server_2012_R2, while a
      // server reporting 10.0 is Unknown.
      String aKey = this.Version.Major + "." + this.Version.Minor;

      switch (aKey)
      {
        case "6.0":
          return ServerTypes.Windows_Server_2008;
        case "6.1":
          return ServerTypes.Windows_Server_2008_R2;
        case "6.2":
          return ServerTypes.Windows_Server_2012;
        case "6.3":
          return ServerTypes.Windows_Server_2012_R2;
        default:
          return ServerTypes.Unknown;
      }
    }

    /// <summary>
    /// Bounds are inclusive and results follow version order, so 6.1 to 6.2 returns the 2008 R2 and
    /// 2012 descriptions. A two-part Version has no build, which compares below any build, so a
    /// minVersion of 6.1.7600 excludes 6.1 while a minVersion of 6.1 includes it.
    /// </summary>
    public static List<String> GetServerTypesByVersion(Version minVersion, Version maxVersion)
    {
      List<string> aResult = new List<string>();

      if (new Version(6, 0) >= minVersion && new Version(6, 0) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(ServerTypes.Windows_Server_2008));
      }
      if (new Version(6, 1) >= minVersion && new Version(6, 1) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(ServerTypes.Windows_Server_2008_R2));
      }
      if (new Version(6, 2) >= minVersion && new Version(6, 2) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(ServerTypes.Windows_Server_2012));
      }
      if (new Version(6, 3) >= minVersion && new Version(6, 3) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(ServerTypes.Windows_Server_2012_R2));
      }

      return aResult;
    }

    private WorkstationTypes GetWorkstationType()
    {
      // Only ProductType Workstation is mapped; servers and domain controllers yield Unknown here
      // and are handled by GetServerType.
      if (this.ProductType != ProductTypes.Workstation)
      {
        return WorkstationTypes.Unknown;
      }

      String aKey = this.Version.Major + "." + this.Version.Minor;

      switch (aKey)
      {
        case "5.1":
          return WorkstationTypes.Windows_XP;
        case "5.2":
          return WorkstationTypes.Windows_XP_Professional_x64;
        case "6.0":
          return WorkstationTypes.Windows_Vista;
        case "6.1":
          return WorkstationTypes.Windows_7;
        case "6.2":
          return WorkstationTypes.Windows_8;
        case "6.3":
          return WorkstationTypes.Windows_81;
        case "10.0":
          return WorkstationTypes.Windows_10;
        default:
          return WorkstationTypes.Unknown;
      }
    }

    /// <summary>
    /// Same inclusive range test as GetServerTypesByVersion, over the workstation releases from 5.1
    /// through 10.0.
    /// </summary>
    public static List<String> GetWorkstationTypeByVersion(Version minVersion, Version maxVersion)
    {
      List<string> aResult = new List<string>();

      if (new Version(5, 1) >= minVersion && new Version(5, 1) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(WorkstationTypes.Windows_XP));
      }
      if (new Version(5, 2) >= minVersion && new Version(5, 2) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(WorkstationTypes.Windows_XP_Professional_x64));
      }
      if (new Version(6, 0) >= minVersion && new Version(6, 0) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(WorkstationTypes.Windows_Vista));
      }
      if (new Version(6, 1) >= minVersion && new Version(6, 1) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(WorkstationTypes.Windows_7));
      }
      if (new Version(6, 2) >= minVersion && new Version(6, 2) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(WorkstationTypes.Windows_8));
      }
      if (new Version(6, 3) >= minVersion && new Version(6, 3) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(WorkstationTypes.Windows_81));
      }
      if (new Version(10, 0) >= minVersion && new Version(10, 0) <= maxVersion)
      {
        aResult.Add(FLibEnums.GetEnumDescription(WorkstationTypes.Windows_10));
      }

      return aResult;
    }

    /// <summary>
    /// Ping the computer.
    /// </summary>
    /// <returns>IPStatus indicating if the ping succeed.</returns>
    private IPStatus PingComputer()
    {
      try
      {
        Ping aPing = new Ping();
        // Waits at most 3000 ms; a reply with a non-Success status, such as a timeout, is passed
        // back unchanged.
        PingReply aPingReply = aPing.Send(m_ComputerName, 3000);
        aPing.Dispose();
        if (aPingReply != null)
        {
          return aPingReply.Status;
        }
        else
        {
          return IPStatus.Unknown;
        }
      }
      catch (Exception ex)
      {
        // An exception from Send, for example a name that cannot be resolved, is stored and
        // reported as Unknown, which the constructor treats as unreachable.
        this.SystemInfoException = ex;
        return IPStatus.Unknown;
      }
    }

    private void ResolveIPAddress()
    {
      try
      {
        // Uses the name the DNS lookup returns, which can differ from the name given; when lookup
        // fails the given name is kept.
        IPHostEntry aIPHostEntry = Dns.GetHostEntry(m_ComputerName);
        this.DNSHostName = aIPHostEntry.HostName;
      }
      catch
      {
        this.DNSHostName = m_ComputerName;
      }
    }

    /// <summary>
    /// Get the hash for a specific file.
    /// </summary>
    /// <param name="fileName">Files name.</param>
    internal string GetHash(String fileName)
    {
      // A relative fileName is taken from the assembly's directory; Path.Combine returns an
      // absolute fileName unchanged.
      fileName = Path.Combine(FLibHelper.GetAssemblyDirectory(), fileName);
      FileStream aFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
      MD5CryptoServiceProvider aMD5CryptoServiceProvider = new MD5CryptoServiceProvider();
      // MD5 yields 16 bytes, exactly what the Guid constructor below takes.
      byte[] anArray = aMD5CryptoServiceProvider.ComputeHash(aFileStream);
      aFileStream.Close();

      String aString1 = ("{" + new Guid(36, 28, 30, 35, 37, 44, 7, 46, 9, 0, 2) + "}").ToUpper();
      // Both strings are a braced, hyphenated, upper-case GUID of 38 characters, so the loop can
      // index them in step.
      String aString2 = ("{" + new Guid(anArray) + "}").ToUpper();

      String anInformerHash = String.Empty;
      Int32 anInt = 0;
      Int32 anInt0 = 0;
      
      for (Int32 i = 0; i < aString2.Length; i++)
      {
        anInt = Convert.ToChar(aString2.Substring(i, 1));
        anInt0 = Convert.ToChar(aString1.Substring(i, 1));
        // XORs matching characters and writes each result as two upper-case hex digits, giving 76
        // characters; the braces and hyphens sit at the same positions in both strings and always
        // produce "00".
        anInformerHash += Convert.ToInt32(Convert.ToChar(anInt ^ anInt0)).ToString("x2").ToUpper();
      }
      return anInformerHash;
    }
  }
}
