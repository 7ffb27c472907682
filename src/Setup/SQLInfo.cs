/*
 * Gathers facts about a SQL Server instance for display and, optionally, the list of its user
 * databases. The constructor builds a connection string to the master database, checks that a
 * connection can be opened, then reads each server property with its own SERVERPROPERTY query
 * through an FLibSQL instance. A failure at any step ends the constructor and is stored in
 * SqlInfoException rather than thrown, so callers must test that property first.
 */
using FuncLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;

namespace Setup
{
  [Serializable]
  public class SqlInfo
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

    [Browsable(false)]
    public String Password
    {
      get
      {
        return m_Password;
      }
      set
      {
        // The field and the getter hold the PasswordEncryptor token, not the plain text, so
        // reassigning the getter's result would encrypt it twice.
        m_Password = PasswordEncryptor.Encrypt(value);
      }
    }

    [Browsable(false)]
    public String SelectedDatabase { get; set; }

    [Browsable(false)]
    public Boolean WindowsAuthentication { get; set; }
    #endregion

    /// <summary>
    /// These attribute texts are what a PropertyGrid shows; ReadOnly(true) stops the grid from
    /// editing them even though the setters are public.
    /// </summary>
    [DisplayName("Computer Name Physical Net BIOS")]
    [Description("NetBIOS name of the local computer on which the instance of SQL Server is currently running.")]
    [ReadOnly(true)]
    public String ComputerNamePhysicalNetBIOS { get; set; }

    [DisplayName("Edition")]
    [Description("Installed product edition of the instance of SQL Server. Use the value of this property to determine the features and the limits, such as Compute Capacity Limits by Edition of SQL Server. 64-bit versions of the Database Engine append (64-bit) to the version.")]
    [ReadOnly(true)]
    public String Edition { get; set; }

    [DisplayName("Product Version")]
    [Description("Version of the instance of SQL Server, in the form of 'major.minor.build.revision'.")]
    [ReadOnly(true)]
    public String ProductVersion { get; set; }

    [DisplayName("Product Level")]
    [Description("Level of the version of the instance of SQL Server.")]
    [ReadOnly(true)]
    public String ProductLevel { get; set; }

    [DisplayName("Collation")]
    [Description("Name of the default collation for the server.")]
    [ReadOnly(true)]
    public String Collation { get; set; }

    [DisplayName("")]
    [Description("Windows locale identifier (LCID) of the collation.")]
    [ReadOnly(true)]
    public Int32 LCID { get; set; }

    [DisplayName("Instance Name")]
    [Description("Name of the instance to which the user is connected.")]
    [ReadOnly(true)]
    public String InstanceName { get; set; }

    [DisplayName("Is Clustered")]
    [Description("Server instance is configured in a failover cluster.")]
    [ReadOnly(true)]
    public Boolean IsClustered { get; set; }

    [DisplayName("Is Full Text Installed")]
    [Description("The full-text and semantic indexing components are installed on the current instance of SQL Server.")]
    [ReadOnly(true)]
    public Boolean IsFullTextInstalled { get; set; }

    [DisplayName("Is Integrated Security Only")]
    [Description("Server is in integrated security mode.")]
    [ReadOnly(true)]
    public Boolean IsIntegratedSecurityOnly { get; set; }

    [DisplayName("Is Single User")]
    [Description("Server is in single-user mode.")]
    [ReadOnly(true)]
    public Boolean IsSingleUser { get; set; }

    [DisplayName("Edition ID")]
    [Description("EditionID represents the installed product edition of the instance of SQL Server. Use the value of this property to determine features and limits, such as Compute Capacity Limits by Edition of SQL Server.")]
    [ReadOnly(true)]
    public Int32 EditionID { get; set; }

    [DisplayName("Build Clr Version")]
    [Description("Version of the Microsoft .NET Framework common language runtime (CLR) that was used while building the instance of SQL Server.")]
    [ReadOnly(true)]
    public String BuildClrVersion { get; set; }

    [Browsable(false)]
    public Exception SqlInfoException { get; private set; }

    [Browsable(false)]
    public List<String> DataBaseList { get; private set; }
    #endregion

    /// <summary>
    /// selectDatabase only decides whether DataBaseList is filled; the server properties are read
    /// either way.
    /// </summary>
    public SqlInfo(String serverName, String username, String password, Boolean selectDatabase = true)
    {
      try
      {
        if (String.IsNullOrEmpty(serverName))
        {
          throw new Exception("The SQL Server name must not be emty.");
        }
        String aConnStr = null;

        // A null or empty username selects Windows integrated security, and the password is then
        // ignored.
        if (String.IsNullOrEmpty(username))
        {
          aConnStr = String.Format("Server={0};Database=master;Integrated Security=SSPI", serverName);
        }
        else
        {
          // The builder formats and escapes each value, so a password containing ';' stays a
          // single value.
          aConnStr = new SqlConnectionStringBuilder { DataSource = serverName, InitialCatalog = "master", UserID = username, Password = password }.ConnectionString;
        }

        String aError;

        // The helper reports its own failure text through aError, which becomes the message of the
        // stored exception.
        if (!FLibSQL.IsSQLConnectionAvailable(aConnStr, out aError))
        {
          throw new Exception(aError);
        }

        // Each property below runs its own query on aConnStr; a failure midway leaves the later
        // properties at their defaults.
        FLibSQL aFlibSQL = new FLibSQL(Default.flibProvider);
        this.BuildClrVersion = aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('BuildClrVersion') AS BuildClrVersion", aConnStr);
        this.Collation = aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('Collation') AS Collation", aConnStr);
        this.ComputerNamePhysicalNetBIOS = aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('ComputerNamePhysicalNetBIOS') AS ComputerNamePhysicalNetBIOS", aConnStr);
        this.Edition = aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('Edition') AS Edition", aConnStr);
        // EditionID and LCID come back as text and go through Convert.ToInt32, so a non-numeric
        // value throws and ends the constructor.
        this.EditionID = Convert.ToInt32(aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('EditionID') AS EditionID", aConnStr));
        this.InstanceName = aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('InstanceName') AS InstanceName", aConnStr);
        this.IsClustered = FLibConverter.StringToBool(aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('IsClustered') AS IsClustered", aConnStr));
        this.IsFullTextInstalled = FLibConverter.StringToBool(aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('IsFullTextInstalled') AS IsFullTextInstalled", aConnStr));
        this.IsIntegratedSecurityOnly = FLibConverter.StringToBool(aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('IsIntegratedSecurityOnly') AS IsIntegratedSecurityOnly", aConnStr));
        this.IsSingleUser = FLibConverter.StringToBool(aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('IsSingleUser') AS IsSingleUser", aConnStr));
        this.LCID = Convert.ToInt32(aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('LCID') AS LCID", aConnStr));
        this.ProductVersion = aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('ProductVersion') AS ProductVersion", aConnStr);
        this.ProductLevel = aFlibSQL.GetSqlStringValue("SELECT SERVERPROPERTY('ProductLevel') AS ProductLevel", aConnStr);

        // The list is created before the optional fill, so it is empty rather than null when
        // selectDatabase is false; it stays null only if an earlier step threw.
        this.DataBaseList = new List<string>();
        
        if (selectDatabase)
        {
          // The empty string always comes first, ahead of the database names.
          this.DataBaseList.Add("");
          // System databases are left out and names come sorted: with master, tempdb, model, msdb,
          // Reports and Archive on the server the list becomes "", "Archive", "Reports".
          DataTable aTable = aFlibSQL.GetDataTable("SELECT name FROM sys.databases WHERE name NOT IN ('master', 'tempdb', 'model', 'msdb') ORDER BY name", aConnStr);
          for (Int32 i = 0; i < aTable.Rows.Count; i++)
          {
            this.DataBaseList.Add(aTable.Rows[i]["name"].ToString());
          }
        }
      }
      catch (Exception ex)
      {
        // Properties read before the failure keep their values.
        this.SqlInfoException = ex;
      }
    }
  }
}
