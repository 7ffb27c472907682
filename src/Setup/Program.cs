/*
 * Starts the setup form, first making sure the process can write under Program Files (x86). Main
 * checks administrator membership and, only for administrators because || stops early, a real test
 * write. If either fails and the process was not started with the elevation flag, it starts a new
 * copy of itself through the shell's "runas" verb and ends this one. Any exception during that
 * check is swallowed and the form starts anyway.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using System.Deployment.Application;

namespace Setup
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                Boolean isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);

                // Check if the user account has write privileges to the Program Files (x86) folder;
                // a process that was already relaunched with -Elevated is not relaunched again.
                if((!isAdmin || !CanWriteToProgramFiles()) && !FuncLib.FLibCMD.CheckForCommandLineKey(Environment.GetCommandLineArgs(), "Elevated", false))
                {
                  string aFileName;

                  // A network-deployed (ClickOnce) application is started from its CodeBase URI
                  // rather than the Location path.
                  if (ApplicationDeployment.IsNetworkDeployed)
                  {
                    aFileName = Assembly.GetExecutingAssembly().CodeBase; 
                  }
                  else
                  {
                    aFileName = Assembly.GetExecutingAssembly().Location;
                  }
                  
                  ProcessStartInfo psinfo = new ProcessStartInfo(aFileName); 
                  psinfo.UseShellExecute = true;
                  psinfo.Verb = "runas";
                  psinfo.Arguments = "-Elevated";

                  try
                  {
                    // A failure to start, for example a declined elevation prompt, is only
                    // reported; this process still exits below.
                    Process.Start(psinfo);
                  }
                  catch (Exception ex)
                  {
                    MessageBox.Show(ex.Message, "Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }

                  // Returning before Application.Run means this instance never shows the form.
                  Application.Exit();
                  return;
                }
            }
            catch
            {}
                        
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Default());
        }

        /// <summary>
        /// Check if the user account has write privileges to the Program Files (x86) folder.
        /// </summary>
        private static bool CanWriteToProgramFiles()
        {
            String aTestFileName;
            try
            {
                // A new GUID file name avoids touching any existing file; any failure to write or
                // delete the probe, such as access denied, counts as no write access.
                aTestFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), Guid.NewGuid().ToString() + ".txt");
                File.WriteAllText(aTestFileName, "Test");
                File.Delete(aTestFileName);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
