using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FuncLib;
using Setup;
using Stubs;
using Xunit;

namespace Setup.Tests
{
    public class SqlInfoTests
    {
        public SqlInfoTests()
        {
            // flibProvider is static on Default, so SetValue is passed null as its target.
            typeof(Default).GetProperty("flibProvider").SetValue(null, new FLibProvider());
        }

        /// <summary>
        /// Binding to port 0 lets the operating system pick an unused port. Stopping the listener
        /// at once frees that port for the server to take.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ReadsPropertiesAndUserDatabases()
        {
            int port = FreePort();
            // The system names master, tempdb, model and msdb are mixed in with the user databases
            // Sales and Archive so the filtering can be checked.
            using (new SqlServer(port, "setup", "S3cret!", "master", "tempdb", "Sales", "model", "msdb", "Archive").Start())
            {
                SqlInfo info = new SqlInfo("127.0.0.1," + port, "setup", "S3cret!");
                Assert.Null(info.SqlInfoException);
                Assert.Equal(Environment.MachineName, info.ComputerNamePhysicalNetBIOS);
                Assert.Equal("SQL_Latin1_General_CP1_CI_AS", info.Collation);
                Assert.Equal("15.0.2000.5", info.ProductVersion);
                Assert.Equal("", info.InstanceName);
                Assert.Equal(1033, info.LCID);
                Assert.Equal(-2117995310, info.EditionID);
                Assert.True(info.IsFullTextInstalled);
                Assert.False(info.IsIntegratedSecurityOnly);
                // The four system names are dropped and the user databases come back ordered,
                // Archive before Sales. The list begins with one empty entry.
                Assert.Equal(new[] { "", "Archive", "Sales" }, info.DataBaseList);

                // Passing false as the fourth argument skips the database read, which leaves
                // DataBaseList empty rather than null.
                info = new SqlInfo("127.0.0.1," + port, "setup", "S3cret!", false);
                Assert.Null(info.SqlInfoException);
                Assert.Empty(info.DataBaseList);
            }
        }

        [Fact]
        public void FailuresEndInSqlInfoException()
        {
            int port = FreePort();
            using (new SqlServer(port, "setup", "S3cret!").Start())
            {
                SqlInfo info = new SqlInfo("127.0.0.1," + port, "setup", "wrong");
                // Mono's SqlException repeats its errors' messages after its own.
                Assert.StartsWith("Login failed for user 'setup'.", info.SqlInfoException.Message);
                // After a failed login no database list is read, so DataBaseList stays null.
                Assert.Null(info.DataBaseList);
            }
            // An empty server name is reported before any connection is tried.
            Assert.Contains("SQL Server name", new SqlInfo("", "setup", "S3cret!").SqlInfoException.Message);
            // Nothing listens on this second port, so the connection fails with error 40 and the
            // server properties stay null.
            SqlInfo closed = new SqlInfo("127.0.0.1," + FreePort(), "setup", "S3cret!");
            Assert.Null(closed.ComputerNamePhysicalNetBIOS);
            Assert.Contains("error: 40", closed.SqlInfoException.Message);
        }

        [Fact]
        public void FLibSqlLogsServerErrorsAndReturnsNull()
        {
            int port = FreePort();
            FLibProvider provider = new FLibProvider();
            provider.Logging.Logfile = Path.GetTempFileName();
            string connection = "Server=127.0.0.1," + port + ";UID=setup;PWD=S3cret!";
            using (new SqlServer(port, "setup", "S3cret!").Start())
            {
                // The server accepts the login but not these batches. Each FLibSQL call returns
                // null and writes the method name and the server's message to the log.
                Assert.Null(new FLibSQL(provider).GetSqlStringValue("SELECT 1", connection));
                Assert.Null(new FLibSQL(provider).GetDataTable("SELECT name FROM sys.objects", connection));
            }
            // The log is read only after the server has been disposed. The temporary file is
            // deleted before the asserts run.
            string log = File.ReadAllText(provider.Logging.Logfile);
            File.Delete(provider.Logging.Logfile);
            Assert.Contains("GetSqlStringValue() ==> The stand-in does not run this batch: SELECT 1", log);
            Assert.Contains("GetDataTable() ==> The stand-in does not run this batch: SELECT name FROM sys.objects", log);
        }
    }
}
