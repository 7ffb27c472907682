/*
 * Welcome page of the wizard. On load it passes its headline and body text through
 * Default.configuration.ReplaceTokens, so tokens such as {APPLICATIONNAME} are filled in. It also
 * enables the owner's Next button and makes it the form's AcceptButton, so Enter moves to the next
 * page.
 */
namespace Setup.Pages
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.Resources;
	using System.Drawing.Imaging;

	public class Welcome : UserControl
	{
		private readonly Default m_Default;
		private System.ComponentModel.IContainer components;
		private Label lblText;
        private Label lblHeadline;

        public Welcome(Default @default)
			: base()
		{
			InitializeComponent();

			this.m_Default = @default;
		}

        /// <summary>
        /// Load fires once, before the control is first shown, so the tokens are replaced a single
        /// time and later visibility changes keep the replaced text.
        /// </summary>
        private void Welcome_Load(object sender, EventArgs e)
        {
            lblHeadline.Text = Default.configuration.ReplaceTokens(lblHeadline.Text);
            lblText.Text = Default.configuration.ReplaceTokens(lblText.Text);

            m_Default.btnNext.Enabled = true;
            m_Default.AcceptButton = m_Default.btnNext;
        }

        private void Welcome_VisibleChanged(object sender, EventArgs e)
        {
            if (!this.Visible)
                return;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Welcome));
            this.lblText = new System.Windows.Forms.Label();
            this.lblHeadline = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lblText
            // 
            this.lblText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblText.Location = new System.Drawing.Point(0, 55);
            this.lblText.Name = "lblText";
            this.lblText.Size = new System.Drawing.Size(558, 352);
            this.lblText.TabIndex = 3;
            this.lblText.Text = resources.GetString("lblText.Text");
            // 
            // lblHeadline
            // 
            this.lblHeadline.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHeadline.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeadline.Location = new System.Drawing.Point(0, 0);
            this.lblHeadline.Name = "lblHeadline";
            this.lblHeadline.Size = new System.Drawing.Size(551, 55);
            this.lblHeadline.TabIndex = 2;
            this.lblHeadline.Text = "Welcome to the {APPLICATIONNAME} Uninstall Wizard";
            // 
            // Welcome
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.lblText);
            this.Controls.Add(this.lblHeadline);
            this.Name = "Welcome";
            this.Size = new System.Drawing.Size(558, 407);
            this.Load += new System.EventHandler(this.Welcome_Load);
            this.VisibleChanged += new System.EventHandler(this.Welcome_VisibleChanged);
            this.ResumeLayout(false);
        }
		#endregion
	}
}
