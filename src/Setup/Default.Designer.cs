namespace Setup
{
    partial class Default
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Default));
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.lvPageInfo = new System.Windows.Forms.ListView();
            this.setupPanel = new System.Windows.Forms.Panel();
            this.gradientPanel1 = new GradientPanel();
            this.pbsmcLogo = new System.Windows.Forms.PictureBox();
            this.lblHeadline1 = new System.Windows.Forms.Label();
            this.lblHeadline2 = new System.Windows.Forms.Label();
            this.gradientPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbsmcLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Location = new System.Drawing.Point(0, 80);
            this.panel1.Margin = new System.Windows.Forms.Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(784, 1);
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel2.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel2.Location = new System.Drawing.Point(0, 514);
            this.panel2.Margin = new System.Windows.Forms.Padding(0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(784, 1);
            this.panel2.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panel3.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel3.Location = new System.Drawing.Point(200, 81);
            this.panel3.Margin = new System.Windows.Forms.Padding(0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(1, 433);
            this.panel3.TabIndex = 2;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(697, 527);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 6;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnNext
            // 
            this.btnNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNext.Location = new System.Drawing.Point(616, 527);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(75, 23);
            this.btnNext.TabIndex = 7;
            this.btnNext.Text = "Next >";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // lvPageInfo
            // 
            this.lvPageInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.lvPageInfo.BackColor = System.Drawing.SystemColors.Control;
            this.lvPageInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lvPageInfo.Enabled = false;
            this.lvPageInfo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvPageInfo.Location = new System.Drawing.Point(12, 86);
            this.lvPageInfo.MultiSelect = false;
            this.lvPageInfo.Name = "lvPageInfo";
            this.lvPageInfo.Scrollable = false;
            this.lvPageInfo.Size = new System.Drawing.Size(185, 421);
            this.lvPageInfo.TabIndex = 9;
            this.lvPageInfo.UseCompatibleStateImageBehavior = false;
            this.lvPageInfo.View = System.Windows.Forms.View.List;
            // 
            // setupPanel
            // 
            this.setupPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.setupPanel.BackColor = System.Drawing.SystemColors.Control;
            this.setupPanel.Location = new System.Drawing.Point(214, 94);
            this.setupPanel.Name = "setupPanel";
            this.setupPanel.Size = new System.Drawing.Size(558, 407);
            this.setupPanel.TabIndex = 10;
            // 
            // gradientPanel1
            // 
            this.gradientPanel1.Controls.Add(this.pbsmcLogo);
            this.gradientPanel1.Controls.Add(this.lblHeadline1);
            this.gradientPanel1.Controls.Add(this.lblHeadline2);
            this.gradientPanel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.gradientPanel1.Location = new System.Drawing.Point(0, 0);
            this.gradientPanel1.Name = "gradientPanel1";
            this.gradientPanel1.Size = new System.Drawing.Size(784, 80);
            this.gradientPanel1.TabIndex = 5;
            // 
            // pbsmcLogo
            // 
            this.pbsmcLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pbsmcLogo.Image = global::Setup.Properties.Resources.LogoSELLEZO48px;
            this.pbsmcLogo.Location = new System.Drawing.Point(724, 12);
            this.pbsmcLogo.Name = "pbsmcLogo";
            this.pbsmcLogo.Size = new System.Drawing.Size(48, 48);
            this.pbsmcLogo.TabIndex = 5;
            this.pbsmcLogo.TabStop = false;
            // 
            // lblHeadline1
            // 
            this.lblHeadline1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHeadline1.BackColor = System.Drawing.Color.Transparent;
            this.lblHeadline1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblHeadline1.Location = new System.Drawing.Point(12, 9);
            this.lblHeadline1.Name = "lblHeadline1";
            this.lblHeadline1.Size = new System.Drawing.Size(654, 24);
            this.lblHeadline1.TabIndex = 3;
            this.lblHeadline1.Text = "This is the headline";
            this.lblHeadline1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblHeadline2
            // 
            this.lblHeadline2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblHeadline2.BackColor = System.Drawing.Color.Transparent;
            this.lblHeadline2.Location = new System.Drawing.Point(27, 42);
            this.lblHeadline2.Name = "lblHeadline2";
            this.lblHeadline2.Size = new System.Drawing.Size(639, 24);
            this.lblHeadline2.TabIndex = 4;
            this.lblHeadline2.Text = "This is the second headline which can be longer than the first headline.";
            this.lblHeadline2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // Default
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(784, 562);
            this.Controls.Add(this.setupPanel);
            this.Controls.Add(this.lvPageInfo);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.gradientPanel1);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 600);
            this.Name = "Default";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Setup";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Default_FormClosing);
            this.Load += new System.EventHandler(this.Default_Load);
            this.Shown += new System.EventHandler(this.Default_Shown);
            this.gradientPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pbsmcLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label lblHeadline1;
        private System.Windows.Forms.Label lblHeadline2;
        private GradientPanel gradientPanel1;
        private System.Windows.Forms.ListView lvPageInfo;
        private System.Windows.Forms.Panel setupPanel;
        public System.Windows.Forms.Button btnClose;
        public System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.PictureBox pbsmcLogo;
    }
}
