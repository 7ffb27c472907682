// Runs the wizard's Default form in a message loop on the test's thread, as Program.Main does,
// and calls the steps one after another from a timer inside that loop.
using System;
using System.IO;
using System.Windows.Forms;
using Setup;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    internal static class WizardHost
    {
        public static string ConfigurationFile
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(Default).Assembly.Location), "__Configuration.dat"); }
        }

        /// <summary>
        /// Shows a new Default form and runs each step with it, 300 ms apart, while the loop runs.
        /// Returns once the loop has ended, or fails after the timeout.
        /// </summary>
        public static void Run(params Action<Default>[] steps)
        {
            Default form = new Default();
            Timer timer = new Timer { Interval = 300 };
            int next = 0;
            Exception failure = null;
            DateTime deadline = DateTime.Now.AddSeconds(60);
            timer.Tick += delegate
            {
                try
                {
                    if (DateTime.Now > deadline)
                        throw new TimeoutException("The wizard did not end.");
                    if (next < steps.Length)
                        steps[next++](form);
                }
                catch (Exception ex)
                {
                    failure = failure ?? ex;
                    timer.Stop();
                    form.CancelFormClosing = false;
                    Application.Exit();
                }
            };
            timer.Start();
            Application.Run(form);
            timer.Stop();
            timer.Dispose();
            if (failure != null)
                throw new Exception("Wizard step failed", failure);
        }
    }
}
