/*
 * Runs the wizard's uninstall end to end. It lays out folders, files, a Start menu link and an
 * HKLM uninstall key under a temporary root, then saves a Configuration describing them to
 * WizardHost.ConfigurationFile. Default is driven through WizardHost with one click on Next. The
 * test then checks what was removed and what was kept, the progress bar, and the self-delete
 * script written to the temp folder. Dispose deletes the configuration file and the whole
 * temporary root afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Setup.Tests
{
    public class UninstallTests : IDisposable
    {
        private readonly string m_Root = Path.Combine(Path.GetTempPath(), "uninstall-test");

        public void Dispose()
        {
            File.Delete(WizardHost.ConfigurationFile);
            Directory.Delete(m_Root, true);
        }

        [Fact]
        public void NextRemovesFilesEmptyFoldersLinkAndEntryThenEnds()
        {
            string app = Path.Combine(m_Root, "app"), data = Path.Combine(m_Root, "data"), menu = Path.Combine(m_Root, "menu");
            // The GUID only names the uninstall key, whose removal is asserted at the end.
            string guid = "{7E57C0DE-0000-4000-8000-000000000003}", key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + guid;
            Configuration configuration = new Configuration { ProductGUID = guid, StartMenuFolder = menu, StartMenuLinkFile = Path.Combine(menu, "App.lnk") };
            configuration.DirectoryList.AddRange(new[] { app, Path.Combine(app, "sub"), data });
            // Puts one f.txt in each listed folder: app, app\sub and data.
            configuration.FileList.AddRange(configuration.DirectoryList.Select(d => Path.Combine(d, "f.txt")));
            foreach (string directory in configuration.DirectoryList.Concat(new[] { menu }))
                Directory.CreateDirectory(directory);
            // user.txt is not in FileList. It must survive the uninstall and keep data from being
            // removed as an empty folder.
            foreach (string file in configuration.FileList.Concat(new[] { configuration.StartMenuLinkFile, Path.Combine(data, "user.txt") }))
                File.WriteAllText(file, "x");
            using (RegistryKey entry = Registry.LocalMachine.CreateSubKey(key))
                entry.SetValue("DisplayName", "App");
            Assert.True(configuration.Save(WizardHost.ConfigurationFile));

            Default wizard = null;
            ProgressBar bar = null;
            int seen = 0;
            // Existing .cmd files are recorded so the uninstall's new script can be found by
            // difference at the end.
            string[] scripts = Directory.GetFiles(Path.GetTempPath(), "*.cmd");
            WizardHost.Run(form =>
            {
                wizard = form;
                bar = (ProgressBar)form.Controls.Find("progressBar", true).Single();
                // The first "Deleting ..." posts a read of the bar, which runs at the next message handling.
                Label label = (Label)form.Controls.Find("lblProgressBar", true).Single();
                EventHandler first = null;
                // The handler detaches itself on first use, so only the first label change takes a
                // sample of the bar.
                first = delegate { label.TextChanged -= first; form.BeginInvoke((MethodInvoker)delegate { seen = bar.Value; }); };
                label.TextChanged += first;
                form.btnNext.PerformClick();
            });

            Assert.False(Directory.Exists(app));
            // data is kept, holding only the unlisted file.
            Assert.Equal(new[] { Path.Combine(data, "user.txt") }, Directory.GetFileSystemEntries(data));
            // The menu folder, emptied of its link, is removed too.
            Assert.False(Directory.Exists(menu));
            Assert.Null(Registry.LocalMachine.OpenSubKey(key));
            Assert.False(File.Exists(WizardHost.ConfigurationFile));
            Assert.True(wizard.IsDisposed);
            Assert.Equal(new[] { 5, 6 }, new[] { bar.Value, bar.Maximum });
            // Messages are handled between entries, so the window redraws while the removal runs.
            Assert.InRange(seen, 1, 4);
            // cmd.exe is kept off PATH, so SelfDelete's script stays unrun: it removes the program's folder.
            string script = Directory.GetFiles(Path.GetTempPath(), "*.cmd").Except(scripts).Single();
            // Forward slashes in the executable's path are turned into backslashes to match the
            // path as written in the script.
            Assert.Contains("RD \"" + Path.GetDirectoryName(Application.ExecutablePath).Replace('/', '\\') + "\" /S /Q", File.ReadAllText(script));
            // Deleting the script keeps it out of the next run's snapshot of existing files.
            File.Delete(script);
        }
    }
}
