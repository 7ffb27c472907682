/*
 * Exercises the uninstall wizard end to end. Each test writes or deletes the shared configuration
 * file, then drives the wizard through WizardHost.Run with a callback that reads the form's
 * controls and closes it. Assertions run on values captured into locals after Run returns. Other
 * tests round-trip Configuration through Save and Load, check token replacement, and start the
 * built program as a separate mono process, counting its running copies through /proc. Every test
 * uses the same configuration file, so the constructor and Dispose reset the static provider and
 * delete the file around each test.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using FuncLib;
using Setup;
using Xunit;

namespace Setup.Tests
{
    public class DefaultTests : IDisposable
    {
        public DefaultTests()
        {
            // xUnit builds a new instance per test, so this reflection call gives Default a fresh
            // FLibProvider through its static flibProvider property before every test.
            typeof(Default).GetProperty("flibProvider").SetValue(null, new FLibProvider());
        }

        public void Dispose()
        {
            // Removes the configuration file after each test so one test's saved file never feeds
            // the next.
            File.Delete(WizardHost.ConfigurationFile);
        }

        private static Configuration SaveConfiguration(SystemInfo systemInfo = null)
        {
            // The title, headline and welcome-text assertions below are built from this name and
            // version.
            Configuration configuration = new Configuration { ApplicationName = "Demo App", ApplicationVersion = "2.1", SystemInfo = systemInfo };
            Assert.True(configuration.Save(WizardHost.ConfigurationFile));
            return configuration;
        }

        private static T Find<T>(Control parent, string name) where T : Control
        {
            // Searches the whole control tree. Single throws when no control or more than one
            // carries the name, so a renamed control fails the test at once.
            return (T)parent.Controls.Find(name, true).Single();
        }

        [Fact]
        public void StartShowsTitleWelcomePageAndPageList()
        {
            SaveConfiguration();
            string title = null, headline = null, text = null;
            string[] pages = null;
            bool nextEnabled = false;
            // Run hands the live form to the callback. Values are copied into locals because the
            // assertions run only after the form is closed and Run returns.
            WizardHost.Run(form =>
            {
                title = form.Text;
                headline = Find<Label>(form, "lblHeadline").Text;
                text = Find<Label>(form, "lblText").Text;
                pages = Find<ListView>(form, "lvPageInfo").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                nextEnabled = form.btnNext.Enabled;
                // Clicking Close ends the run; without it Run would not return.
                form.btnClose.PerformClick();
            });
            Assert.Equal("Uninstall - Demo App 2.1", title);
            Assert.Equal("Welcome to the Demo App Uninstall Wizard", headline);
            Assert.Contains("Demo App 2.1", text);
            // No brace left in the text means every token in the welcome text was replaced.
            Assert.DoesNotContain("{", text);
            Assert.Equal(new[] { "Uninstall", "" }, pages);
            Assert.True(nextEnabled);
        }

        [Fact]
        public void StartWithoutConfigurationShowsMessageAndEnds()
        {
            File.Delete(WizardHost.ConfigurationFile);
            string message = null;
            WizardHost.Run(form =>
            {
                // While the error box is shown it is the only other open form, so the first form
                // that is not the wizard is the box.
                Form box = Application.OpenForms.Cast<Form>().First(f => f != form);
                // Mono's message box draws its text itself and keeps it in a private field.
                message = box.Text + " " + string.Join(" ", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(box)));
                box.Close();
            });
            Assert.Contains("Setup - Error", message);
            Assert.Contains("Configuration file not found.", message);
            // Without a file the wizard ends without storing any configuration.
            Assert.Null(Default.configuration);
        }

        // The built program beside the tests, where its stand-ins lie, not xunit's shadow copy.
        private static readonly string BuiltProgram = new Uri(typeof(Default).Assembly.CodeBase).LocalPath;

        private static int[] RunningWizards()
        {
            // Each numeric folder in /proc is a process, and its cmdline holds the command it was
            // started with, so matching the program path finds every running copy. An IOException
            // means the process exited between listing and reading, and that process is skipped.
            return Directory.GetDirectories("/proc").Where(d => char.IsDigit(Path.GetFileName(d)[0]))
                .Where(d => { try { return File.ReadAllText(d + "/cmdline").Contains(BuiltProgram); } catch (IOException) { return false; } })
                .Select(d => int.Parse(Path.GetFileName(d))).ToArray();
        }

        [Fact]
        public void RelaunchWhenTheWriteTestFailsHappensOnce()
        {
            File.Delete(WizardHost.ConfigurationFile);
            try
            {
                // Root is an administrator here; the write test fails in /proc, where nothing can be written.
                ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + BuiltProgram + "\"") { WorkingDirectory = "/proc", UseShellExecute = false };
                // The first process must end within 30 seconds after starting its replacement.
                Assert.True(Process.Start(start).WaitForExit(30000));
                Thread.Sleep(3000);
                int[] relaunched = RunningWizards();
                Thread.Sleep(2000);
                // Two snapshots taken two seconds apart must both show exactly one copy, and the
                // same process. A relaunch loop would show a new id or more copies.
                Assert.Single(relaunched);
                Assert.Equal(relaunched, RunningWizards());
            }
            finally
            {
                // Keeps killing until three polls in a row, about 200 ms apart, find no copy. The
                // quiet count drops back to 0 whenever one is found, so a copy that starts late is
                // still caught.
                for (int quiet = 0; quiet < 3; quiet = RunningWizards().Length == 0 ? quiet + 1 : 0)
                {
                    foreach (int id in RunningWizards())
                        try { Process.GetProcessById(id).Kill(); } catch (Exception) { }
                    Thread.Sleep(200);
                }
            }
        }

        [Fact]
        public void CloseIsRefusedWhileFlagIsSetAndEscapeEnterClose()
        {
            SaveConfiguration();
            bool visibleAfterRefusedClose = false;
            WizardHost.Run(form =>
            {
                // Close is refused while the form's flag is set, so the form stays visible after
                // this call.
                form.Close();
                visibleAfterRefusedClose = form.Visible;
                // btnClose is the CancelButton, so Escape triggers the same close as a click.
                Assert.Same(form.btnClose, form.CancelButton);
                form.btnClose.PerformClick();
            });
            Assert.True(visibleAfterRefusedClose);
        }

        [Fact]
        public void SaveThenLoadKeepsValuesAndBinderRefusesOtherTypes()
        {
            Configuration saved = SaveConfiguration(new SystemInfo());
            Configuration loaded = Configuration.Load(WizardHost.ConfigurationFile);
            Assert.Equal("Demo App", loaded.ApplicationName);
            Assert.Equal("2.1", loaded.ApplicationVersion);
            Assert.Equal(saved.Manufacturer, loaded.Manufacturer);
            Assert.Empty(loaded.FileList);
            Assert.Equal(saved.SystemInfo.Caption, loaded.SystemInfo.Caption);
            Assert.Equal(saved.SystemInfo.Version, loaded.SystemInfo.Version);

            // Overwrites the file with a serialized Hashtable. Load must return null for it, just
            // as it does for a missing file.
            using (FileStream stream = File.Create(WizardHost.ConfigurationFile))
                new BinaryFormatter().Serialize(stream, new Hashtable { { "ApplicationName", "x" } });
            Assert.Null(Configuration.Load(WizardHost.ConfigurationFile));
            Assert.Null(Configuration.Load(WizardHost.ConfigurationFile + ".missing"));
        }

        [Fact]
        public void ReplaceTokensFillsEachTokenAndDropsNullOnes()
        {
            Configuration configuration = new Configuration { ApplicationName = "App", ApplicationVersion = "2.1", ProductGUID = "{G}" };
            // The manufacturer values come from Configuration's defaults. The last token has no
            // value here and leaves only the trailing space.
            Assert.Equal("App 2.1 {G} weldeDor http://www.weldedor.example http://www.weldedor.example/support ",
                configuration.ReplaceTokens("{APPLICATIONNAME} {APPLICATIONVERSION} {PRODUCTGUID} {MANUFACTURER} {MANUFACTURERURL} {MANUFACTURERSUPPORTURL} {APPLICATIONCAMELCASENAME}"));
        }
    }
}
