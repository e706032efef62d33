namespace DrasaNia
{
    partial class drasaNiaForm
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(drasaNiaForm));
            this.drasaNiaTray = new System.Windows.Forms.NotifyIcon(this.components);
            this.drasaNiaMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Options = new System.Windows.Forms.ToolStripMenuItem();
            this.Chat = new System.Windows.Forms.ToolStripMenuItem();
            this.Launch = new System.Windows.Forms.ToolStripMenuItem();
            this.Specify = new System.Windows.Forms.ToolStripMenuItem();
            this.Forums = new System.Windows.Forms.ToolStripMenuItem();
            this.How = new System.Windows.Forms.ToolStripMenuItem();
            this.Forward = new System.Windows.Forms.ToolStripMenuItem();
            this.Exit = new System.Windows.Forms.ToolStripMenuItem();
            this.drasaNiaGameNotification = new System.Windows.Forms.ToolTip(this.components);
            this.boxInfo = new System.Windows.Forms.GroupBox();
            this.lblInternalIP = new System.Windows.Forms.Label();
            this.lblGatewayIP = new System.Windows.Forms.Label();
            this.lblExternalIP = new System.Windows.Forms.Label();
            this.boxSettings = new System.Windows.Forms.GroupBox();
            this.radStartupNo = new System.Windows.Forms.RadioButton();
            this.radStartupYes = new System.Windows.Forms.RadioButton();
            this.lblStartup = new System.Windows.Forms.Label();
            this.lblPath = new System.Windows.Forms.Label();
            this.tbxPath = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.drasaNiaMenu.SuspendLayout();
            this.boxInfo.SuspendLayout();
            this.boxSettings.SuspendLayout();
            this.SuspendLayout();
            // 
            // drasaNiaTray
            // 
            this.drasaNiaTray.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            this.drasaNiaTray.BalloonTipTitle = "Game hosted!";
            this.drasaNiaTray.ContextMenuStrip = this.drasaNiaMenu;
            this.drasaNiaTray.Icon = ((System.Drawing.Icon)(resources.GetObject("drasaNiaTray.Icon")));
            this.drasaNiaTray.Visible = true;
            this.drasaNiaTray.Click += new System.EventHandler(this.drasaNiaMenu_Opened);
            this.drasaNiaTray.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.drasaNiaTray_MouseDoubleClick);
            // 
            // drasaNiaMenu
            // 
            this.drasaNiaMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Options,
            this.toolStripSeparator3,
            this.Chat,
            this.Launch,
            this.Specify,
            this.toolStripSeparator2,
            this.Forums,
            this.How,
            this.Forward,
            this.toolStripSeparator1,
            this.Exit});
            this.drasaNiaMenu.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.drasaNiaMenu.Name = "drasaNiaMenu";
            this.drasaNiaMenu.Size = new System.Drawing.Size(185, 220);
            this.drasaNiaMenu.Opened += new System.EventHandler(this.drasaNiaMenu_Opened);
            this.drasaNiaMenu.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.drasaNiaMenu_ItemClicked);
            // 
            // Options
            // 
            this.Options.Name = "Options";
            this.Options.Size = new System.Drawing.Size(184, 22);
            this.Options.Text = "Edit Options";
            this.Options.Click += new System.EventHandler(this.Options_Click);
            // 
            // Chat
            // 
            this.Chat.Name = "Chat";
            this.Chat.Size = new System.Drawing.Size(184, 22);
            this.Chat.Text = "Player Lobby";
            // 
            // Launch
            // 
            this.Launch.Enabled = false;
            this.Launch.Name = "Launch";
            this.Launch.Size = new System.Drawing.Size(184, 22);
            this.Launch.Text = "Launch C&&C95";
            // 
            // Specify
            // 
            this.Specify.Name = "Specify";
            this.Specify.Size = new System.Drawing.Size(184, 22);
            this.Specify.Text = "Select CC95 path";
            // 
            // Forums
            // 
            this.Forums.Name = "Forums";
            this.Forums.Size = new System.Drawing.Size(184, 22);
            this.Forums.Text = "Forums";
            // 
            // How
            // 
            this.How.Name = "How";
            this.How.Size = new System.Drawing.Size(184, 22);
            this.How.Text = "How to play";
            // 
            // Forward
            // 
            this.Forward.Enabled = false;
            this.Forward.Name = "Forward";
            this.Forward.Size = new System.Drawing.Size(184, 22);
            this.Forward.Text = "How to Forward Port";
            // 
            // Exit
            // 
            this.Exit.Name = "Exit";
            this.Exit.Size = new System.Drawing.Size(184, 22);
            this.Exit.Text = "Exit";
            // 
            // drasaNiaGameNotification
            // 
            this.drasaNiaGameNotification.IsBalloon = true;
            // 
            // boxInfo
            // 
            this.boxInfo.Controls.Add(this.lblInternalIP);
            this.boxInfo.Controls.Add(this.lblGatewayIP);
            this.boxInfo.Controls.Add(this.lblExternalIP);
            this.boxInfo.Location = new System.Drawing.Point(12, 12);
            this.boxInfo.Name = "boxInfo";
            this.boxInfo.Size = new System.Drawing.Size(200, 86);
            this.boxInfo.TabIndex = 1;
            this.boxInfo.TabStop = false;
            this.boxInfo.Text = "Information";
            // 
            // lblInternalIP
            // 
            this.lblInternalIP.AutoSize = true;
            this.lblInternalIP.Location = new System.Drawing.Point(6, 21);
            this.lblInternalIP.Name = "lblInternalIP";
            this.lblInternalIP.Size = new System.Drawing.Size(79, 13);
            this.lblInternalIP.TabIndex = 0;
            this.lblInternalIP.Text = "Internal IP: ???";
            // 
            // lblGatewayIP
            // 
            this.lblGatewayIP.AutoSize = true;
            this.lblGatewayIP.Location = new System.Drawing.Point(6, 61);
            this.lblGatewayIP.Name = "lblGatewayIP";
            this.lblGatewayIP.Size = new System.Drawing.Size(86, 13);
            this.lblGatewayIP.TabIndex = 2;
            this.lblGatewayIP.Text = "Gateway IP: ???";
            // 
            // lblExternalIP
            // 
            this.lblExternalIP.AutoSize = true;
            this.lblExternalIP.Location = new System.Drawing.Point(6, 41);
            this.lblExternalIP.Name = "lblExternalIP";
            this.lblExternalIP.Size = new System.Drawing.Size(82, 13);
            this.lblExternalIP.TabIndex = 1;
            this.lblExternalIP.Text = "External IP: ???";
            // 
            // boxSettings
            // 
            this.boxSettings.Controls.Add(this.radStartupNo);
            this.boxSettings.Controls.Add(this.radStartupYes);
            this.boxSettings.Controls.Add(this.lblStartup);
            this.boxSettings.Controls.Add(this.lblPath);
            this.boxSettings.Controls.Add(this.tbxPath);
            this.boxSettings.Location = new System.Drawing.Point(12, 105);
            this.boxSettings.Name = "boxSettings";
            this.boxSettings.Size = new System.Drawing.Size(200, 107);
            this.boxSettings.TabIndex = 2;
            this.boxSettings.TabStop = false;
            this.boxSettings.Text = "Settings";
            // 
            // radStartupNo
            // 
            this.radStartupNo.AutoSize = true;
            this.radStartupNo.Location = new System.Drawing.Point(58, 82);
            this.radStartupNo.Name = "radStartupNo";
            this.radStartupNo.Size = new System.Drawing.Size(39, 17);
            this.radStartupNo.TabIndex = 3;
            this.radStartupNo.TabStop = true;
            this.radStartupNo.Text = "No";
            this.radStartupNo.UseVisualStyleBackColor = true;
            // 
            // radStartupYes
            // 
            this.radStartupYes.AutoSize = true;
            this.radStartupYes.Location = new System.Drawing.Point(9, 82);
            this.radStartupYes.Name = "radStartupYes";
            this.radStartupYes.Size = new System.Drawing.Size(43, 17);
            this.radStartupYes.TabIndex = 2;
            this.radStartupYes.TabStop = true;
            this.radStartupYes.Text = "Yes";
            this.radStartupYes.UseVisualStyleBackColor = true;
            // 
            // lblStartup
            // 
            this.lblStartup.AutoSize = true;
            this.lblStartup.Location = new System.Drawing.Point(6, 65);
            this.lblStartup.Name = "lblStartup";
            this.lblStartup.Size = new System.Drawing.Size(178, 13);
            this.lblStartup.TabIndex = 2;
            this.lblStartup.Text = "Load DrasaNia when Windows starts:";
            // 
            // lblPath
            // 
            this.lblPath.AutoSize = true;
            this.lblPath.Location = new System.Drawing.Point(6, 22);
            this.lblPath.Name = "lblPath";
            this.lblPath.Size = new System.Drawing.Size(67, 13);
            this.lblPath.TabIndex = 1;
            this.lblPath.Text = "C&&C95 Path:";
            // 
            // tbxPath
            // 
            this.tbxPath.Location = new System.Drawing.Point(9, 38);
            this.tbxPath.Name = "tbxPath";
            this.tbxPath.Size = new System.Drawing.Size(185, 20);
            this.tbxPath.TabIndex = 1;
            this.tbxPath.Enter += new System.EventHandler(this.tbxPath_Enter);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(56, 218);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(137, 218);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(181, 6);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(181, 6);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(181, 6);
            // 
            // drasaNiaForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(223, 247);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.boxSettings);
            this.Controls.Add(this.boxInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "drasaNiaForm";
            this.Text = "DrasaNia Options";
            this.Load += new System.EventHandler(this.drasaNiaForm_Load);
            this.Shown += new System.EventHandler(this.drasaNiaForm_Shown);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.drasaNiaForm_FormClosed);
            this.drasaNiaMenu.ResumeLayout(false);
            this.boxInfo.ResumeLayout(false);
            this.boxInfo.PerformLayout();
            this.boxSettings.ResumeLayout(false);
            this.boxSettings.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.NotifyIcon drasaNiaTray;
        private System.Windows.Forms.ContextMenuStrip drasaNiaMenu;
        private System.Windows.Forms.ToolStripMenuItem Exit;
        private System.Windows.Forms.ToolStripMenuItem Chat;
        private System.Windows.Forms.ToolStripMenuItem Forums;
        private System.Windows.Forms.ToolStripMenuItem Forward;
        private System.Windows.Forms.ToolStripMenuItem How;
        private System.Windows.Forms.ToolStripMenuItem Launch;
        private System.Windows.Forms.ToolStripMenuItem Specify;
        private System.Windows.Forms.ToolTip drasaNiaGameNotification;
        private System.Windows.Forms.GroupBox boxInfo;
        private System.Windows.Forms.Label lblGatewayIP;
        private System.Windows.Forms.Label lblExternalIP;
        private System.Windows.Forms.Label lblInternalIP;
        private System.Windows.Forms.GroupBox boxSettings;
        private System.Windows.Forms.Label lblPath;
        private System.Windows.Forms.TextBox tbxPath;
        private System.Windows.Forms.Label lblStartup;
        private System.Windows.Forms.RadioButton radStartupNo;
        private System.Windows.Forms.RadioButton radStartupYes;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolStripMenuItem Options;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    }
}
