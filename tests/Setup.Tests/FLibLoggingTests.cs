/*
 * Checks FLibLogging, the logger reached through FLibProvider. The tests cover the line format
 * written to the log file for each level, how LoggingLevel, EventLoggingLevel and DisableLogging
 * filter entries, file-name prefixes, rotation past MaxLogFileSize, and which entries reach the
 * event log. Each test instance writes into its own temporary folder, created by the constructor
 * and removed with its contents by Dispose. NewLogging also gives every logger a fresh file name
 * there, so no test reads another's entries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FuncLib;
using Xunit;

namespace Setup.Tests
{
    public class FLibLoggingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "FLibLoggingTests-" + Guid.NewGuid().ToString("N"));

        public FLibLoggingTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private FLibLogging NewLogging(string eventLogName = "Application")
        {
            // The provider's name argument selects the event log that entries are written to, as
            // the last test shows.
            FLibLogging logging = new FLibProvider(eventLogName).Logging;
            logging.Logfile = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".log");
            return logging;
        }

        [Fact]
        public void ProviderWritesCMTraceLinesForEachLevel()
        {
            FLibLogging logging = NewLogging();
            object[] parameters = { "a", null, 5 };
            logging.LogInfo("Type.Method", parameters, 0);
            logging.LogEvent("Fn", "careful", FLibErrorLevels.Warning);
            // Use2012Format changes only the time fraction: seven digits instead of ".000+-120".
            logging.Use2012Format = true;
            logging.LogEvent("Fn", "failed", "trace", FLibErrorLevels.Error);

            string user = Regex.Escape(FLibHelper.GetRequestingUser());
            // {0} takes the time fraction and {1} the entry type: 1 information, 2 warning, 3
            // error. {{4}} survives string.Format as the regex quantifier {4}.
            string tail = "]LOG]!><time=\"\\d\\d:\\d\\d:\\d\\d{0}\" date=\"\\d\\d-\\d\\d-\\d{{4}}\" component=\"FuncLib 1\\.0\\.0\\.0\" context=\"\" type=\"{1}\" thread=\"\" file=\"\">\n";
            // The pattern is anchored at both ends, so the file holds exactly these three entries.
            // The null parameter prints as nothing between the commas, and the trace follows the
            // message after a blank line.
            Assert.Matches("^<!\\[LOG\\[" + user + " --> INFORMATION: Type\\.Method\\(a, , 5\\) ==> 0" + string.Format(tail, "\\.000\\+-120", 1)
                + "<!\\[LOG\\[" + user + " --> WARNING: Fn ==> careful" + string.Format(tail, "\\.000\\+-120", 2)
                + "<!\\[LOG\\[" + user + " --> ERROR: Fn ==> failed\r\n\r\ntrace" + string.Format(tail, "\\.0000000", 3) + "$",
                File.ReadAllText(logging.Logfile));
            // LogInfo writes an empty string back into the caller's array in place of null.
            Assert.Equal("", parameters[1]);
        }

        /// <summary>
        /// Writes one entry of each level and returns their types joined by commas. For example it
        /// gives "2,3" when only errors and warnings pass, and null when no file was created at
        /// all.
        /// </summary>
        private string LoggedTypes(Action<FLibLogging> setup)
        {
            FLibLogging logging = NewLogging();
            setup(logging);
            logging.LogInfo("F", null);
            logging.LogEvent("", "m", FLibErrorLevels.Warning);
            logging.LogEvent("", "m", FLibErrorLevels.Error);
            if (!File.Exists(logging.Logfile))
                return null;
            return string.Join(",", Regex.Matches(File.ReadAllText(logging.Logfile), "type=\"(\\d)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void LevelFiltersAndDisableLoggingDecideWhatIsWritten()
        {
            Assert.Equal("1,2,3", LoggedTypes(l => { }));
            Assert.Equal("2,3", LoggedTypes(l => l.LoggingLevel = FLibLoggingLevels.ErrorsAndWarnings));
            Assert.Equal("3", LoggedTypes(l => l.LoggingLevel = FLibLoggingLevels.Errors));
            Assert.Null(LoggedTypes(l => l.LoggingLevel = FLibLoggingLevels.None));
            // The event-log level does not filter what goes to the file.
            Assert.Equal("1,2,3", LoggedTypes(l => l.EventLoggingLevel = FLibLoggingLevels.None));
            Assert.Null(LoggedTypes(l => l.DisableLogging = true));
        }

        [Fact]
        public void LogFilePrefixAndRotationPastSizeLimit()
        {
            // Without a set path the log is FuncLib.log in the current directory.
            Assert.Equal(Path.Combine(FLibHelper.GetCurrentDirectory(), "FuncLib.log"), new FLibProvider().Logging.Logfile);
            FLibLogging logging = NewLogging();
            string name = Path.GetFileName(logging.Logfile), backup = Path.ChangeExtension(logging.Logfile, "lo_");
            Assert.Equal(Path.Combine(dir, "DP." + name), logging.GetLogFile("DP"));
            // A blank prefix leaves the name unchanged.
            Assert.Equal(logging.Logfile, logging.GetLogFile(" "));

            // The file starts exactly at the limit, so the next write rotates it. The file moves
            // to the .lo_ backup, replacing the older one, and the new entry starts a fresh file.
            File.WriteAllText(logging.Logfile, new string('x', 102400));
            File.WriteAllText(backup, "older backup");
            logging.MaxLogFileSize = 102400;
            logging.LogEvent("", "first", FLibErrorLevels.Warning);
            Assert.Equal(102400, new FileInfo(backup).Length);
            Assert.Contains("WARNING: first]", File.ReadAllText(logging.Logfile));

            // After this write the limit reads 2048000 and the file still holds the first entry,
            // so a limit of 1 caused no rotation.
            logging.MaxLogFileSize = 1;
            logging.LogEvent("", "second", FLibErrorLevels.Warning);
            Assert.Equal(2048000, logging.MaxLogFileSize);
            Assert.Contains("WARNING: first]", File.ReadAllText(logging.Logfile));
        }

        [Fact]
        public void ErrorReachesEventLogUnderConfiguredSource()
        {
            // Mono keeps the event log in files below the folder this variable names; it reads the
            // variable on every EventLog call, so setting it here is enough.
            string old = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(dir, "events"));
            try
            {
                // The source is first registered to another log. After the provider writes,
                // LogNameFromSourceName reports the provider's log instead.
                EventLog.CreateEventSource("FuncLibTestSource", "OtherLog");
                FLibLogging logging = NewLogging("FuncLibTestLog");
                logging.EventLogSource = "FuncLibTestSource";
                logging.LogEvent("Fn", "ignored", FLibErrorLevels.Warning);
                logging.LogEvent("Fn", "failed", FLibErrorLevels.Error);

                Assert.Equal("FuncLibTestLog", EventLog.LogNameFromSourceName("FuncLibTestSource", "."));
                // Single shows that the warning logged just before did not reach the event log at
                // the default levels.
                EventLogEntry entry = new EventLog("FuncLibTestLog").Entries.Cast<EventLogEntry>().Single();
                Assert.Equal("FuncLibTestSource", entry.Source);
                Assert.Equal(EventLogEntryType.Error, entry.EntryType);
                Assert.Equal("Fn ==> failed", entry.Message);

                // With file logging off and the event level raised, a warning now reaches the
                // event log.
                logging.LoggingLevel = FLibLoggingLevels.None;
                logging.EventLoggingLevel = FLibLoggingLevels.ErrorsAndWarnings;
                logging.LogEvent("Fn", "careful", FLibErrorLevels.Warning);
                entry = new EventLog("FuncLibTestLog").Entries.Cast<EventLogEntry>().Last();
                Assert.Equal(EventLogEntryType.Warning, entry.EntryType);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", old);
            }
        }
    }
}
