/*
 * Main form of the uninstall wizard. On load it sets up the logging provider, reads
 * __Configuration.dat from the program's folder, and builds two pages in setupPanel, a welcome
 * page shown first and an uninstall progress page kept hidden, each listed as an entry in
 * lvPageInfo. btnNext_Click moves from the current page to the next one and updates the headlines.
 * CancelFormClosing blocks every close until the Close button or a failed configuration load
 * clears it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using FuncLib;

namespace Setup
{
    // ====================================================================================================================================
    public partial class Default : Form
    {
        #region Class Fields
        /// <summary>
        /// Configuration.Load and Save log through this provider, so it must be created before the
        /// configuration is read.
        /// </summary>
        static public FLibProvider flibProvider { get; private set; }
        static public Color InfoBackColor = SystemColors.Info;
        static public Color ErrorBackColor = Color.LavenderBlush;
        #endregion

        #region Global Fields
        /// <summary>
        /// Replaced in Default_Load by the loaded settings, or by null when loading fails.
        /// </summary>
        static public Configuration configuration = new Configuration();
        /// <summary>
        /// While true, Default_FormClosing cancels every close request, including the title-bar
        /// button.
        /// </summary>
        public bool CancelFormClosing = true;
        #endregion

        #region Constructors
        public Default()
        {
            InitializeComponent();
        }
        #endregion

        #region Initialization
        private void Default_Load(object sender, EventArgs e)
        {
            // Runs first because Configuration.Load logs its failures through the provider.
            InitializeFlibProvider();
            string cfgFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "__Configuration.dat");
            configuration = Configuration.Load(cfgFile);

            if (configuration == null)
            {
                string message = "Configuration file not found.";
                MessageBox.Show(message, "Setup - Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Application.Exit raises FormClosing as well, so the flag must be cleared first
                // or the exit would be cancelled.
                CancelFormClosing = false;
                Application.Exit();
                return;
            }

            Text = "Uninstall - " + configuration.ApplicationName + " " + configuration.ApplicationVersion;

            // The progress page is added hidden and sent back after the welcome page is created,
            // so the welcome control is brought to the front again afterwards to stay on top.
            Control control = InitializePages();

            AddPage(new Pages.Uninstallation(this), "", "Uninstall in progress ...");

            control.BringToFront();
            control.Visible = true;
        }

        /// <summary>
        /// Sets the height of the rows in ListView
        /// http://stackoverflow.com/questions/638296/change-the-height-of-a-listview-item
        /// </summary>
        /// <param name="listView">ListView to set the height for</param>
        /// <param name="height">height to set</param>
        private void SetListViewRowHeight(ListView listView, int height)
        {
            // A ListView row grows to fit its small image size, so an image list of 1-pixel-wide
            // images at the given height sets the row height without any images being added.
            ImageList imgList = new ImageList();

            imgList.ImageSize = new Size(1, height);
            imgList.TransparentColor = Color.Transparent;

            listView.SmallImageList = imgList;
        }

        private Control InitializePages()
        {
            SetListViewRowHeight(lvPageInfo, 20); 
            lvPageInfo.Columns.Add("Headline", 185);

            ListViewItemEx lvItem = new ListViewItemEx();
            // The first entry starts enabled, and btnNext_Click treats the enabled entry as the
            // current page.
            lvItem.IsEnabled = true;
            lvItem.Font = new Font(lvItem.Font, FontStyle.Bold);
            lvItem.Headline1 = "Uninstall";
            lvItem.Headline2 = "";
            lvItem.SetupControl = new Pages.Welcome(this);
            lvItem.SetupControl.Dock = DockStyle.Fill;
            setupPanel.Controls.Add(lvItem.SetupControl);

            lblHeadline1.Text = lvItem.Headline1;
            lblHeadline2.Text = configuration.ReplaceTokens(lvItem.Headline2);

            lvPageInfo.Items.Add(lvItem);

            return lvItem.SetupControl;
        }

        private Control AddPage(Control control, string headline1, string headline2)
        {
            ListViewItemEx lvItem = new ListViewItemEx();
            lvItem.Headline1 = headline1;
            // Tokens are replaced once here, so btnNext_Click can show Headline2 as stored.
            lvItem.Headline2 = configuration.ReplaceTokens(headline2);
            lvItem.SetupControl = control;
            lvItem.SetupControl.Dock = DockStyle.Fill;
            lvItem.SetupControl.Visible = false;
            lvItem.SetupControl.SendToBack();
            setupPanel.Controls.Add(lvItem.SetupControl);

            lvPageInfo.Items.Add(lvItem);

            return lvItem.SetupControl;
        }

        #endregion

        #region Functions

        private void InitializeFlibProvider()
        {
            flibProvider = new FuncLib.FLibProvider();
            flibProvider.Logging.DisableLogging = true;
        }

        #endregion

        #region Event Handling

        public void btnNext_Click(object sender, EventArgs e)
        {
            // Finds the enabled entry that is not the last one. Example: with welcome at 0 and
            // progress at 1, the first click moves to 1, and later clicks change nothing because
            // the enabled entry is then the last.
            for (int i = 0; i < lvPageInfo.Items.Count; i++)
            {
                ListViewItemEx lvItem = ((ListViewItemEx)lvPageInfo.Items[i]);
                if ((lvItem.IsEnabled) && (i < lvPageInfo.Items.Count - 1))
                {
                    //
                    // current visible page
                    lvItem.IsEnabled = false;
                    lvItem.Font = new Font(lvItem.Font, FontStyle.Regular);
                    lvItem.SetupControl.Visible = false;
                    lvItem.SetupControl.SendToBack();

                    //
                    // next visible page
                    ListViewItemEx lvNextItem = ((ListViewItemEx)lvPageInfo.Items[i + 1]);
                    lvNextItem.IsEnabled = true;
                    // The bold font is derived from the previous item's font, which was just set
                    // to regular.
                    lvNextItem.Font = new Font(lvItem.Font, FontStyle.Bold);
                    lblHeadline1.Text = lvNextItem.Headline1;
                    lblHeadline2.Text = lvNextItem.Headline2;

                    // A following entry without a control still becomes current and sets the
                    // headlines, but no page is shown.
                    if (lvNextItem.SetupControl == null)
                        break;

                    lvNextItem.SetupControl.BringToFront();
                    lvNextItem.SetupControl.Visible = true;

                    break;
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            CancelFormClosing = false;
            Close();
        }

        private void Default_Shown(object sender, EventArgs e)
        {
            // Enter then presses Close, as Escape already does through CancelButton, and both go
            // through btnClose_Click, which clears CancelFormClosing.
            AcceptButton = btnClose;
            btnClose.Focus();
        }

        private void Default_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = CancelFormClosing;
        }

        #endregion
    }
}
