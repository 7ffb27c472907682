/*
 * Checks SCCM2012Info and the summary tree that Configuration builds from its parts. The
 * constructor points the WMI_REPOSITORY variable at an XML file in the Data folder beside the
 * tests, so SCCM2012Info reads its site values from that file, and Dispose clears the variable
 * again. The summary test shows which sections appear and in what order. It also shows how
 * passwords are masked, or credentials hidden, depending on the authentication flags.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Setup.Tests
{
    public class SccmTests : IDisposable
    {
        private readonly string m_Repository = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "site.xml");

        public SccmTests()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", m_Repository);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
        }

        private static string[] Texts(TreeNodeCollection nodes)
        {
            // Returns the texts of direct children only, in order.
            return nodes.Cast<TreeNode>().Select(node => node.Text).ToArray();
        }

        [Fact]
        public void Sccm2012InfoReadsTheLocalSiteAndFailsWithoutOne()
        {
            SCCM2012Info info = new SCCM2012Info("CM01", null, null);
            // A successful read leaves SccmInfoException null instead of throwing.
            Assert.Null(info.SccmInfoException);
            Assert.Equal(new[] { "P01", "Head Office", "CM01.corp.example", "5.00.8790.1000", "8790", @"E:\Site", "Upgrade", "Primary", "SQL01.corp.example", "CM_P01" },
                new[] { info.SiteCode, info.SiteName, info.SiteServer, info.SiteVersion, info.SiteBuildNumber, info.SiteInstallDir, info.SiteStatus, info.SiteType, info.SQLServerName, info.SQLDatabase });

            string noLocalSite = Path.GetTempFileName();
            // A copy of the repository with every ">True<" changed to ">False<" has no site
            // flagged as local. The constructor records that failure in SccmInfoException instead
            // of throwing.
            File.WriteAllText(noLocalSite, File.ReadAllText(m_Repository).Replace(">True<", ">False<"));
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", noLocalSite);
            Assert.Equal("SCCM 2012 namespace not found.", new SCCM2012Info("CM01", null, null).SccmInfoException.Message);
            File.Delete(noLocalSite);
        }

        [Fact]
        public void SummaryShowsEachSectionAndMasksPasswords()
        {
            SystemInfo system = new SystemInfo();
            SqlInfo sql = new SqlInfo("", null, null) { ComputerNamePhysicalNetBIOS = "SQL01", Username = "sa", Password = "secret" };
            SCCM2012Info sccm = new SCCM2012Info("CM01", null, null) { ComputerName = "CM01", Username = "cm", Password = "pass" };
            Configuration configuration = new Configuration { ApplicationName = "App", ApplicationVersion = "2.1", DestinationLocation = "/opt/app", SystemInfo = system, SqlInfo = sql, Sccm2012Info = sccm };

            // Sections appear in a fixed order: system, destination, SQL Server, then SCCM.
            TreeNode root = configuration.GetSummaryTreeNodes();
            Assert.Equal("Installation Summary for App 2.1", root.Text);
            Assert.Equal(new[] { "System", "Destination Location", "SQL Server", "SCCM 2012 Server" }, Texts(root.Nodes));
            Assert.Equal(new[] { "Computer Name: " + Environment.MachineName, "Operating System: " + system, "Administrative Rights: " + system.IsAdministrator }, Texts(root.Nodes[0].Nodes));
            Assert.Equal(new[] { "/opt/app" }, Texts(root.Nodes[1].Nodes));
            // Passwords are masked with one asterisk per character: six for "secret", four for
            // "pass".
            Assert.Equal(new[] { "Computer Name: SQL01", "Windows Authentication: False", "Username: sa", "Password: ******" }, Texts(root.Nodes[2].Nodes));
            // The site fields in the SCCM section come from the repository file, not from the
            // test.
            Assert.Equal(new[] { "Computer Name: CM01", "Site Code: P01", "Site Name: Head Office", "Version: 5.00.8790.1000", "Build Number: 8790",
                "Integrated Authentication: False", "Username: cm", "Password: ****" }, Texts(root.Nodes[3].Nodes));

            // Windows authentication replaces the SQL username and password with the selected
            // database. Integrated authentication drops the credentials from the SCCM section.
            sql.WindowsAuthentication = true;
            sql.SelectedDatabase = "CM_P01";
            sccm.IntegratedAuthentication = true;
            root = configuration.GetSummaryTreeNodes();
            Assert.Equal(new[] { "Computer Name: SQL01", "Windows Authentication: True", "Selected Database: CM_P01" }, Texts(root.Nodes[2].Nodes));
            Assert.DoesNotContain(Texts(root.Nodes[3].Nodes), text => text.StartsWith("Username") || text.StartsWith("Password"));

            // Sections whose info is missing are left out, so only the destination remains.
            root = new Configuration { DestinationLocation = "/opt/app" }.GetSummaryTreeNodes();
            Assert.Equal(new[] { "Destination Location" }, Texts(root.Nodes));
        }
    }
}
