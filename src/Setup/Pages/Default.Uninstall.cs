/*
 * Wizard page that runs the whole removal on the UI thread as soon as it becomes visible. It hides
 * the owner's Next and Close buttons, then walks Default.configuration's file list and directory
 * list from the end, updating the progress bar and label for each entry. It then removes the Start
 * menu link, the ARPConfiguration entry for the product GUID and __Configuration.dat beside the
 * assembly. SelfDelete starts a hidden script that removes the executable and its folder after the
 * process exits, and the application closes once CancelFormClosing is cleared.
 */
using System.IO;
using FuncLib;
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;

namespace Setup.Pages
{
    public class Uninstallation : UserControl
    {
        private readonly Default m_Default;
        private System.ComponentModel.IContainer components;
        
		private Label lblProgressBar;
		private ProgressBar progressBar;
        private Label lblDescription;
        
		public Uninstallation(Default @default)
		{
			InitializeComponent();

			this.m_Default = @default;
		}

        /// <summary>
        /// VisibleChanged fires when the page hides as well as when it shows, so the early return
        /// keeps the removal from running on hide.
        /// </summary>
        private void Uninstallation_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible)
                return;

			m_Default.btnNext.Visible = false;
            m_Default.btnClose.Visible = false;

			// Handles pending messages so the hidden buttons and the page are redrawn before the
			// removal starts; each list entry below handles them again to redraw the progress.
			Application.DoEvents();

			// Perform uninstallation here ...
			UninstallSoftware();
        }

        /// <summary>
        /// Each step catches its own exceptions so one failure does not stop the rest, and the
        /// outer catch makes sure Application.Exit is still reached. Thread.Sleep spaces each list
        /// entry 100 ms apart, so 50 files and 10 directories take at least 6 seconds.
        /// </summary>
        private void UninstallSoftware()
        {
            try
            {
                progressBar.Minimum = 0;
                // Maximum is the file count plus the directory count, so 40 files and 5
                // directories give 45 steps. A directory that is not empty is skipped without a
                // step, so the bar may end short of full.
                progressBar.Maximum = Default.configuration.FileList.Count;
                progressBar.Maximum += Default.configuration.DirectoryList.Count;
                progressBar.Value = progressBar.Minimum;

                // Remove Files ...
                for (int _counter = Default.configuration.FileList.Count() - 1; _counter >= 0; _counter--)
                {
                    // The list is read from the last entry back, so files are removed in the
                    // reverse of their stored order.
                    String _fileSystemEntry = Default.configuration.FileList[_counter];

                    try
                    {
                        // The step is counted before the delete, so a file that cannot be deleted
                        // still advances the bar; File.Delete does not throw for a file that is
                        // already gone.
                        progressBar.Value += 1;
                        lblProgressBar.Text = "Deleting " + _fileSystemEntry;
                        File.Delete(_fileSystemEntry);
                    }
                    catch
                    {
                    }

                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                // Remove StartMenu Files/Folders ...
                try
                {
                    // The folder is deleted only after its link file, and Directory.Delete without
                    // recursion fails on a folder that still holds anything, which then stays in
                    // place.
                    if (Default.configuration.StartMenuLinkFile != null && File.Exists(Default.configuration.StartMenuLinkFile))
                    {
                        File.Delete(Default.configuration.StartMenuLinkFile);
                        Directory.Delete(Default.configuration.StartMenuFolder);
                    }
                }
                catch
                {
                    // Just move to the next step should the StartMenu link file
                    // not be deleted for different reasons.
                }

                // Remove Directories ...
                for (int _counter = Default.configuration.DirectoryList.Count() - 1; _counter >= 0; _counter--)
                {
                    try
                    {
                        // Directories are taken from the end of the list as well. When parents are
                        // stored before their subfolders, the subfolders are removed first and the
                        // parent is then empty in turn.
                        String _fileSystemEntry = Default.configuration.DirectoryList[_counter];

                        // Only empty directories are removed; one still holding user files stays
                        // without a progress step, and one that no longer exists makes the
                        // enumeration throw and is skipped.
                        if (!Directory.EnumerateFileSystemEntries(_fileSystemEntry).Any())
                        {
                            progressBar.Value += 1;
                            lblProgressBar.Text = "Deleting " + _fileSystemEntry;
                            Directory.Delete(_fileSystemEntry);
                        }
                    }
                    catch
                    {
                    }

                    Application.DoEvents();
                    Thread.Sleep(100);
                }

                // Remove Registry entry ...
                ARPConfiguration _arpConfiguration = new ARPConfiguration();
                // This call is outside any inner try, so an exception here skips the configuration
                // file and SelfDelete and goes straight to the closing code.
                _arpConfiguration.Delete(Default.configuration.ProductGUID);

                try 
                {
                    // The configuration file is looked up beside the running assembly, not in the
                    // working directory.
                    File.Delete(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "__Configuration.dat"));
                }
                catch 
                {
                    // Just move to the next step should the Configuration file
                    // not be deleted for different reasons.
                }

                // Remove self ...
                SelfDelete();
            }
            catch
            {
            }

            // Cleared before Application.Exit, which runs whether or not the steps above
            // succeeded.
            m_Default.CancelFormClosing = false;
            Application.Exit();
        }
        /// <summary>
        /// Writes a batch script to the temp folder and runs it through a hidden cmd.exe, so the
        /// executable can be deleted once this process exits and releases the file. The script
        /// tries to delete the executable about once a second, up to 61 attempts (counter 0 through
        /// 60). It then removes the folder, retrying the same way, only if the folder is empty, and
        /// ends by deleting itself.
        /// </summary>
        private void SelfDelete()
        {
            try
            {
                // Keeping the script in the temp folder places it outside the folder the script
                // removes.
                String _cmdFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cmd");

                // Forward slashes become backslashes so the paths written into the script use
                // Windows separators.
                String _processFile = Application.ExecutablePath.Replace("/", "\\"); 
                String _processFolder = Path.GetDirectoryName(Application.ExecutablePath).Replace("/", "\\");
                
                StreamWriter _streamWriter = new StreamWriter(_cmdFile);
                _streamWriter.WriteLine("@ECHO OFF");
                
                // Delete executable ...
                _streamWriter.WriteLine("SET /A DEL_COUNTER = 0");
                _streamWriter.WriteLine(":LOOP1");
                _streamWriter.WriteLine("IF /I %DEL_COUNTER% GTR 60 GOTO :END");
                // CHOICE with a default answer and a 1-second timeout acts as a pause that needs
                // no input, giving the process time to exit before each attempt.
                _streamWriter.WriteLine("CHOICE /C Y /N /D Y /T 1");
                _streamWriter.WriteLine("DEL \"" + _processFile + "\" /F /Q");
                _streamWriter.WriteLine("IF NOT EXIST \"" + _processFile + "\" GOTO :DELETEFOLDER");
                _streamWriter.WriteLine("SET /A DEL_COUNTER = %DEL_COUNTER% + 1");
                _streamWriter.WriteLine("GOTO :LOOP1");
                
                // Delete Folder ...
                _streamWriter.WriteLine(":DELETEFOLDER");
                // DIR /B /A lists every entry, hidden ones included; if it prints anything, the
                // loop body jumps to END, so a folder that still holds files is left in place.
                _streamWriter.WriteLine("FOR /F %%i in ('DIR /B /A \"" + _processFolder + "\\*\"') DO (");
                _streamWriter.WriteLine("GOTO :END" );
                _streamWriter.WriteLine(")" );

                _streamWriter.WriteLine("SET /A DEL_COUNTER = 0");
                _streamWriter.WriteLine(":LOOP2");
                _streamWriter.WriteLine("IF /I %DEL_COUNTER% GTR 60 GOTO :END");
                _streamWriter.WriteLine("CHOICE /C Y /N /D Y /T 1");
                // Reached only after the folder was found empty.
                _streamWriter.WriteLine("RD \"" + _processFolder + "\" /S /Q");
                _streamWriter.WriteLine("IF NOT EXIST \"" + _processFolder + "\" GOTO :END");
                _streamWriter.WriteLine("SET /A DEL_COUNTER = %DEL_COUNTER% + 1");
                _streamWriter.WriteLine("GOTO :LOOP2");

                // Exit program
                _streamWriter.WriteLine(":END");
                // The script deletes its own file as its final command, on every path that reaches
                // END.
                _streamWriter.WriteLine("DEL \"" + _cmdFile + "\" /F /Q");
                _streamWriter.Flush();
                _streamWriter.Close();

                ProcessStartInfo _processInfo = new ProcessStartInfo();
                    
                // /C makes cmd exit when the script ends, and the quotes keep a temp path
                // containing spaces intact.
                _processInfo.Arguments = "/C \"" + _cmdFile + "\"";
                _processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                // Using the temp folder as the working directory keeps the cmd process from
                // holding the program folder open while RD tries to remove it.
                _processInfo.WorkingDirectory = Path.GetTempPath();
                _processInfo.CreateNoWindow = true;
                _processInfo.FileName = "cmd.exe";
                Process.Start(_processInfo);
            }
            catch
            {
                // Failures are ignored; the program and its folder are then left in place.
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		#region Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.lblProgressBar = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.lblDescription = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblProgressBar
            // 
            this.lblProgressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblProgressBar.Location = new System.Drawing.Point(0, 30);
            this.lblProgressBar.Name = "lblProgressBar";
            this.lblProgressBar.Size = new System.Drawing.Size(558, 23);
            this.lblProgressBar.TabIndex = 16;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(0, 56);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(558, 23);
            this.progressBar.TabIndex = 15;
            // 
            // lblDescription
            // 
            this.lblDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblDescription.Location = new System.Drawing.Point(0, 0);
            this.lblDescription.Name = "lblDescription";
            this.lblDescription.Size = new System.Drawing.Size(558, 30);
            this.lblDescription.TabIndex = 14;
            this.lblDescription.Text = "Uninstalling files, please wait ...";
            // 
            // Uninstallation
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblProgressBar);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblDescription);
            this.Name = "Uninstallation";
            this.Size = new System.Drawing.Size(558, 407);
            this.VisibleChanged += new System.EventHandler(this.Uninstallation_VisibleChanged);
            this.ResumeLayout(false);

		}
		#endregion
	}
}
