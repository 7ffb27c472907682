/*
 * Collects facts about a Configuration Manager site over WMI in a single constructor call. It
 * first asks the server's \root\sms namespace which provider serves the local site, then opens
 * that site namespace to read the SMS_Site record, and finally looks up the site's SQL Server role
 * for the database server and name. Failures are kept in SccmInfoException instead of being
 * thrown, so callers must check it before trusting the other properties.
 */
using FuncLib;
using System;
using System.ComponentModel;
using System.Management;
using System.Windows.Forms;

namespace Setup
{
  [Serializable]
  public class SCCM2012Info
  {
    #region Private fields...
    private String m_Password;
    #endregion

    #region Public properties...
    #region Browsable(false) properties...
    [Browsable(false)]
    public String ComputerName { get; set; }

    [Browsable(false)]
    public String Username { get; set; }

    /// <summary>
    /// The setter stores the PasswordEncryptor token rather than the plain text, and the getter
    /// returns that token; assigning the getter's value back would encrypt it a second time.
    /// </summary>
    [Browsable(false)]
    public String Password
    {
      get
      {
        return m_Password;
      }
      set
      {
        m_Password = PasswordEncryptor.Encrypt(value);
      }
    }

    [Browsable(false)]
    public Boolean IntegratedAuthentication { get; set; }
    #endregion

    [DisplayName("Site Code")]
    [ReadOnly(true)]
    public String SiteCode { get; private set; }

    [DisplayName("Site Name")]
    [ReadOnly(true)]
    public String SiteName { get; private set; }

    [DisplayName("Site Server")]
    [ReadOnly(true)]
    public String SiteServer { get; private set; }

    [DisplayName("Site Version")]
    [ReadOnly(true)]
    public String SiteVersion { get; private set; }

    [DisplayName("Site Build Number")]
    [ReadOnly(true)]
    public String SiteBuildNumber { get; private set; }

    [DisplayName("Site Type")]
    [ReadOnly(true)]
    public String SiteType { get; private set; }

    [DisplayName("Site Status")]
    [ReadOnly(true)]
    public String SiteStatus { get; private set; }

    [DisplayName("Site Install Dir")]
    [ReadOnly(true)]
    public String SiteInstallDir { get; private set; }

    [DisplayName("SQL Server Name")]
    [ReadOnly(true)]
    public String SQLServerName { get; private set; }

    [DisplayName("SQL Database")]
    [ReadOnly(true)]
    public String SQLDatabase { get; private set; }

    #region Browsable(false) properties...
    [Browsable(false)]
    public Exception SccmInfoException { get; private set; }
    #endregion
    #endregion

    /// <summary>
    /// The username and password serve only the WMI connections here; this constructor does not set
    /// the ComputerName, Username, Password or IntegratedAuthentication properties.
    /// </summary>
    public SCCM2012Info(String serverName, String username, String password)
    {
      try
      {

        ManagementProvider aManagementProvider = new ManagementProvider(serverName, "\\root\\sms", username, password);
        ManagementObjectCollection aManagementObjectCollection = aManagementProvider.GetManagementObjectCollection("SELECT * FROM SMS_ProviderLocation");
        String aNamespacePath = null;

        foreach (ManagementBaseObject objMgmt in aManagementObjectCollection)
        {
          // Only the first row flagged as provider for the local site is used; if no row is
          // flagged, aNamespacePath and SiteCode are still null when they reach the check below.
          if (Convert.ToBoolean(objMgmt.Properties["ProviderForLocalSite"].Value))
          {
            aNamespacePath = objMgmt.Properties["NameSpacePath"].Value.ToString();
            this.SiteCode = objMgmt.Properties["SiteCode"].Value.ToString();
            break;
          }
        }

        if (!FLibValidation.IsString(aNamespacePath) || !FLibValidation.IsString(this.SiteCode))
        {
          throw new Exception("SCCM 2012 namespace not found.");
        }

        // The second connection targets the site-specific namespace path taken from the provider
        // row instead of \root\sms.
        aManagementProvider = new ManagementProvider(aNamespacePath, username, password);

        ManagementObject aManagementObject;

        aManagementObject = aManagementProvider.GetManagementObject(aNamespacePath + ":SMS_Site.SiteCode='" + this.SiteCode + "'");
        this.SiteBuildNumber = aManagementObject.Properties["BuildNumber"].Value.ToString();
        this.SiteInstallDir = aManagementObject.Properties["InstallDir"].Value.ToString();
        this.SiteName = aManagementObject.Properties["SiteName"].Value.ToString();
        this.SiteServer = aManagementObject.Properties["ServerName"].Value.ToString();

        // Maps the numeric status to text, so "3" becomes "Failed"; any code outside 1 to 5
        // becomes "Undefined".
        switch (aManagementObject.Properties["Status"].Value.ToString())
        {
          case "1":
            this.SiteStatus = "Active";
            break;
          case "2":
            this.SiteStatus = "Pending";
            break;
          case "3":
            this.SiteStatus = "Failed";
            break;
          case "4":
            this.SiteStatus = "Deleted";
            break;
          case "5":
            this.SiteStatus = "Upgrade";
            break;
          default:
            this.SiteStatus = "Undefined";
            break;
        }

        // Only codes 1 and 2 have names; any other type code becomes "Undefined".
        switch (aManagementObject.Properties["Type"].Value.ToString())
        {
          case "1":
            this.SiteType = "Secondary";
            break;
          case "2":
            this.SiteType = "Primary";
            break;
          default:
            this.SiteType = "Undefined";
            break;
        }

        this.SiteVersion = aManagementObject.Properties["Version"].Value.ToString();

        // This lookup has its own catch, so a missing SQL role leaves only SQLServerName and
        // SQLDatabase null while the site fields read above are kept.
        try
        {
          // Builds the WMI key of the SMS SQL Server resource for this site server and site code;
          // the C# escapes produce the nested quotes and doubled backslashes that the key path
          // contains.
          String aPath = String.Format("{0}:SMS_SCI_SysResUse.FileType=2,ItemName=\"[\\\"Display=\\\\\\\\{1}\\\\\\\"]MSWNET:[\\\"SMS_SITE={2}\\\"]\\\\\\\\{1}\\\\,SMS SQL Server\",ItemType=\"System Resource Usage\",SiteCode=\"{2}\"", aNamespacePath, SiteServer, SiteCode);
          aManagementObject = aManagementProvider.GetManagementObject(aPath);
          ManagementBaseObject[] aPropLists = (ManagementBaseObject[])aManagementObject.Properties["PropLists"].Value;
          foreach (ManagementBaseObject objMgmt in aPropLists)
          {
            if (objMgmt.Properties["PropertyListName"].Value.ToString() == "Databases")
            {
              Object[] objValue = (Object[])objMgmt.Properties["Values"].Value;
              // Splits the first entry of the Databases list at commas and trims the parts, so a
              // value "a, b, c" gives server "b" and database "c".
              String[] aArray = objValue[0].ToString().Split(',');
              this.SQLServerName = aArray[1].Trim();
              this.SQLDatabase = aArray[2].Trim();
              break;
            }
          }
        }
        catch {}
      }
      catch (Exception ex)
      {
        // The exception is kept, and any property not reached before it stays null.
        this.SccmInfoException = ex;
      }
    }
  }
}
