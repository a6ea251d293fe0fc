namespace Fenleno.ExtensionKit.VAF.Installer
{
    using MFilesAPI;
    using System;
    using System.Windows.Forms;

    public partial class InstallerForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Label AuthTypeLabel;
        private Label UserLabel;
        private TextBox UserTextBox;
        private Label DomainLabel;
        private TextBox DomainTextBox;
        private Label PasswordLabel;
        private TextBox PasswordTextBox;
        private ComboBox AuthTypeComboBox;
        private Label Title;
        private Button InstallBtn;
        private Button CancelBtn;
        private Label ProgressLabel;
        private Button ConnectToServerBtn;
        private Label Description;
        private Label VaultLabel;
        private ComboBox VaultsComboBox;
        private Label StatusLabel;
        private TextBox ServerNameTextBox;
        private Label ServerNameLabel;
        private Label PortNumberLabel;
        private TextBox PortNumTextBox;
        private Label ProtocolLabel;
        private ComboBox ProtocolComboBox;
        private CheckBox EncryptedConnCheckBox;
        private ProgressBar ProgressBar;
        private System.ComponentModel.BackgroundWorker ConnectBackgroundWorker;
        private System.ComponentModel.BackgroundWorker GetApplicationVersionBackgroundWorker;
        private System.ComponentModel.BackgroundWorker InstallApplicationBackgroundWorker;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(InstallerForm));
            this.Title = new System.Windows.Forms.Label();
            this.Description = new System.Windows.Forms.Label();
            this.ServerNameLabel = new System.Windows.Forms.Label();
            this.ServerNameTextBox = new System.Windows.Forms.TextBox();
            this.ProtocolLabel = new System.Windows.Forms.Label();
            this.ProtocolComboBox = new System.Windows.Forms.ComboBox();
            this.PortNumberLabel = new System.Windows.Forms.Label();
            this.PortNumTextBox = new System.Windows.Forms.TextBox();
            this.EncryptedConnCheckBox = new System.Windows.Forms.CheckBox();
            this.AuthTypeLabel = new System.Windows.Forms.Label();
            this.AuthTypeComboBox = new System.Windows.Forms.ComboBox();
            this.DomainLabel = new System.Windows.Forms.Label();
            this.DomainTextBox = new System.Windows.Forms.TextBox();
            this.UserLabel = new System.Windows.Forms.Label();
            this.UserTextBox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.ConnectToServerBtn = new System.Windows.Forms.Button();
            this.VaultLabel = new System.Windows.Forms.Label();
            this.VaultsComboBox = new System.Windows.Forms.ComboBox();
            this.StatusLabel = new System.Windows.Forms.Label();
            this.ProgressBar = new System.Windows.Forms.ProgressBar();
            this.ProgressLabel = new System.Windows.Forms.Label();
            this.InstallBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.ConnectBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.GetApplicationVersionBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.InstallApplicationBackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // Title
            // 
            this.Title.AutoSize = true;
            this.Title.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F);
            this.Title.Location = new System.Drawing.Point(20, 20);
            this.Title.Name = "Title";
            this.Title.Size = new System.Drawing.Size(350, 39);
            this.Title.TabIndex = 0;
            this.Title.Text = "Extension Kit installer";
            // 
            // Description
            // 
            this.Description.Location = new System.Drawing.Point(20, 50);
            this.Description.Name = "Description";
            this.Description.Size = new System.Drawing.Size(560, 20);
            this.Description.TabIndex = 12;
            this.Description.Text = "Version of Extension Kit will be installed to the selected M-Files vault.";
            // 
            // ServerNameLabel
            // 
            this.ServerNameLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ServerNameLabel.AutoSize = true;
            this.ServerNameLabel.Location = new System.Drawing.Point(20, 85);
            this.ServerNameLabel.Name = "ServerNameLabel";
            this.ServerNameLabel.Size = new System.Drawing.Size(168, 31);
            this.ServerNameLabel.TabIndex = 17;
            this.ServerNameLabel.Text = "Server name";
            // 
            // ServerNameTextBox
            // 
            this.ServerNameTextBox.Enabled = false;
            this.ServerNameTextBox.Location = new System.Drawing.Point(110, 80);
            this.ServerNameTextBox.Name = "ServerNameTextBox";
            this.ServerNameTextBox.Size = new System.Drawing.Size(440, 38);
            this.ServerNameTextBox.TabIndex = 16;
            // 
            // ProtocolLabel
            // 
            this.ProtocolLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ProtocolLabel.AutoSize = true;
            this.ProtocolLabel.Location = new System.Drawing.Point(20, 125);
            this.ProtocolLabel.Name = "ProtocolLabel";
            this.ProtocolLabel.Size = new System.Drawing.Size(114, 31);
            this.ProtocolLabel.TabIndex = 20;
            this.ProtocolLabel.Text = "Protocol";
            // 
            // ProtocolComboBox
            // 
            this.ProtocolComboBox.Items.AddRange(new object[] {
            "Local Procedure Call",
            "TCP/IP"});
            this.ProtocolComboBox.Location = new System.Drawing.Point(110, 120);
            this.ProtocolComboBox.Name = "ProtocolComboBox";
            this.ProtocolComboBox.Size = new System.Drawing.Size(220, 39);
            this.ProtocolComboBox.TabIndex = 21;
            this.ProtocolComboBox.Text = "Local Procedure Call";
            this.ProtocolComboBox.SelectedValueChanged += new System.EventHandler(this.ProtocolComboBox_SelectedValueChanged);
            // 
            // PortNumberLabel
            // 
            this.PortNumberLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PortNumberLabel.AutoSize = true;
            this.PortNumberLabel.Location = new System.Drawing.Point(360, 125);
            this.PortNumberLabel.Name = "PortNumberLabel";
            this.PortNumberLabel.Size = new System.Drawing.Size(162, 31);
            this.PortNumberLabel.TabIndex = 18;
            this.PortNumberLabel.Text = "Port number";
            // 
            // PortNumTextBox
            // 
            this.PortNumTextBox.Enabled = false;
            this.PortNumTextBox.Location = new System.Drawing.Point(450, 120);
            this.PortNumTextBox.Name = "PortNumTextBox";
            this.PortNumTextBox.Size = new System.Drawing.Size(100, 38);
            this.PortNumTextBox.TabIndex = 19;
            this.PortNumTextBox.Text = "MFServerCommon_F5EE352D-6A03-4866-9988-C69CEA2C39BF";
            // 
            // EncryptedConnCheckBox
            // 
            this.EncryptedConnCheckBox.Enabled = false;
            this.EncryptedConnCheckBox.Location = new System.Drawing.Point(20, 160);
            this.EncryptedConnCheckBox.Name = "EncryptedConnCheckBox";
            this.EncryptedConnCheckBox.Size = new System.Drawing.Size(250, 20);
            this.EncryptedConnCheckBox.TabIndex = 22;
            this.EncryptedConnCheckBox.Text = "Enforce encrypted connection";
            // 
            // AuthTypeLabel
            // 
            this.AuthTypeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.AuthTypeLabel.AutoSize = true;
            this.AuthTypeLabel.Location = new System.Drawing.Point(20, 200);
            this.AuthTypeLabel.Name = "AuthTypeLabel";
            this.AuthTypeLabel.Size = new System.Drawing.Size(116, 31);
            this.AuthTypeLabel.TabIndex = 0;
            this.AuthTypeLabel.Text = "Login as";
            // 
            // AuthTypeComboBox
            // 
            this.AuthTypeComboBox.Items.AddRange(new object[] {
            "Current Windows user",
            "Specific Windows user",
            "M-Files user"});
            this.AuthTypeComboBox.Location = new System.Drawing.Point(110, 200);
            this.AuthTypeComboBox.Name = "AuthTypeComboBox";
            this.AuthTypeComboBox.Size = new System.Drawing.Size(220, 39);
            this.AuthTypeComboBox.TabIndex = 7;
            this.AuthTypeComboBox.Text = "Current Windows user";
            this.AuthTypeComboBox.SelectedValueChanged += new System.EventHandler(this.AuthTypeComboBox_SelectedValueChanged);
            // 
            // DomainLabel
            // 
            this.DomainLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.DomainLabel.AutoSize = true;
            this.DomainLabel.Location = new System.Drawing.Point(20, 240);
            this.DomainLabel.Name = "DomainLabel";
            this.DomainLabel.Size = new System.Drawing.Size(107, 31);
            this.DomainLabel.TabIndex = 3;
            this.DomainLabel.Text = "Domain";
            // 
            // DomainTextBox
            // 
            this.DomainTextBox.Enabled = false;
            this.DomainTextBox.Location = new System.Drawing.Point(110, 240);
            this.DomainTextBox.Name = "DomainTextBox";
            this.DomainTextBox.Size = new System.Drawing.Size(440, 38);
            this.DomainTextBox.TabIndex = 4;
            // 
            // UserLabel
            // 
            this.UserLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.UserLabel.AutoSize = true;
            this.UserLabel.Location = new System.Drawing.Point(20, 280);
            this.UserLabel.Name = "UserLabel";
            this.UserLabel.Size = new System.Drawing.Size(139, 31);
            this.UserLabel.TabIndex = 1;
            this.UserLabel.Text = "Username";
            // 
            // UserTextBox
            // 
            this.UserTextBox.Enabled = false;
            this.UserTextBox.Location = new System.Drawing.Point(110, 280);
            this.UserTextBox.Name = "UserTextBox";
            this.UserTextBox.Size = new System.Drawing.Size(440, 38);
            this.UserTextBox.TabIndex = 2;
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Location = new System.Drawing.Point(20, 320);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Size = new System.Drawing.Size(134, 31);
            this.PasswordLabel.TabIndex = 5;
            this.PasswordLabel.Text = "Password";
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Enabled = false;
            this.PasswordTextBox.Location = new System.Drawing.Point(110, 320);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.Size = new System.Drawing.Size(440, 38);
            this.PasswordTextBox.TabIndex = 6;
            this.PasswordTextBox.UseSystemPasswordChar = true;
            // 
            // ConnectToServerBtn
            // 
            this.ConnectToServerBtn.ForeColor = System.Drawing.Color.Black;
            this.ConnectToServerBtn.Location = new System.Drawing.Point(20, 360);
            this.ConnectToServerBtn.Name = "ConnectToServerBtn";
            this.ConnectToServerBtn.Size = new System.Drawing.Size(150, 30);
            this.ConnectToServerBtn.TabIndex = 11;
            this.ConnectToServerBtn.Text = "Connect to server";
            this.ConnectToServerBtn.Click += new System.EventHandler(this.ConnectToServerBtn_Click);
            // 
            // VaultLabel
            // 
            this.VaultLabel.Location = new System.Drawing.Point(20, 415);
            this.VaultLabel.Name = "VaultLabel";
            this.VaultLabel.Size = new System.Drawing.Size(110, 20);
            this.VaultLabel.TabIndex = 13;
            this.VaultLabel.Text = "Vault on server";
            // 
            // VaultsComboBox
            // 
            this.VaultsComboBox.Location = new System.Drawing.Point(130, 410);
            this.VaultsComboBox.Name = "VaultsComboBox";
            this.VaultsComboBox.Size = new System.Drawing.Size(420, 39);
            this.VaultsComboBox.TabIndex = 14;
            this.VaultsComboBox.SelectedValueChanged += new System.EventHandler(this.VaultsComboBox_SelectedValueChanged);
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.Location = new System.Drawing.Point(20, 460);
            this.StatusLabel.MaximumSize = new System.Drawing.Size(560, 450);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new System.Drawing.Size(0, 31);
            this.StatusLabel.TabIndex = 15;
            // 
            // ProgressBar
            // 

            this.ProgressBar.Location = new System.Drawing.Point(20, 460);
            this.ProgressBar.MarqueeAnimationSpeed = 10;
            this.ProgressBar.Name = "ProgressBar";
            this.ProgressBar.Size = new System.Drawing.Size(530, 20);
            this.ProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.ProgressBar.TabIndex = 23;
            this.ProgressBar.Visible = false;
            // 
            // ProgressLabel
            // 
            this.ProgressLabel.AutoSize = true;
            this.ProgressLabel.Location = new System.Drawing.Point(20, 490);
            this.ProgressLabel.Name = "ProgressLabel";
            this.ProgressLabel.Size = new System.Drawing.Size(0, 31);
            this.ProgressLabel.TabIndex = 10;
            this.ProgressLabel.Visible = false;
            // 
            // InstallBtn
            // 
            this.InstallBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.InstallBtn.Enabled = false;
            this.InstallBtn.ForeColor = System.Drawing.Color.Black;
            this.InstallBtn.Location = new System.Drawing.Point(470, 560);
            this.InstallBtn.Name = "InstallBtn";
            this.InstallBtn.Size = new System.Drawing.Size(90, 30);
            this.InstallBtn.TabIndex = 8;
            this.InstallBtn.Text = "Install";
            this.InstallBtn.Click += new System.EventHandler(this.InstallBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.ForeColor = System.Drawing.Color.Black;
            this.CancelBtn.Location = new System.Drawing.Point(360, 560);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(90, 30);
            this.CancelBtn.TabIndex = 9;
            this.CancelBtn.Text = "Exit";
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // ConnectBackgroundWorker
            // 
            this.ConnectBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.ConnectToServerWorker_DoWork);
            this.ConnectBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.ConnectToServerWorker_RunWorkerCompleted);
            // 
            // GetApplicationVersionBackgroundWorker
            // 
            this.GetApplicationVersionBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.GetApplicationFromVaultWorker_DoWork);
            this.GetApplicationVersionBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.GetApplicationFromVaultWorker_RunWorkerCompleted);
            // 
            // InstallApplicationBackgroundWorker
            // 
            this.InstallApplicationBackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.InstallApplicationBackgroundWorker_DoWork);
            this.InstallApplicationBackgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.InstallApplicationBackgroundWorker_RunWorkerCompleted);
            // 
            // InstallerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15.5F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.CancelBtn;
            this.ClientSize = new System.Drawing.Size(574, 579);
            this.Controls.Add(this.AuthTypeLabel);
            this.Controls.Add(this.UserLabel);
            this.Controls.Add(this.UserTextBox);
            this.Controls.Add(this.PasswordLabel);
            this.Controls.Add(this.PasswordTextBox);
            this.Controls.Add(this.AuthTypeComboBox);
            this.Controls.Add(this.DomainLabel);
            this.Controls.Add(this.DomainTextBox);
            this.Controls.Add(this.Title);
            this.Controls.Add(this.InstallBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.ProgressLabel);
            this.Controls.Add(this.ConnectToServerBtn);
            this.Controls.Add(this.Description);
            this.Controls.Add(this.VaultLabel);
            this.Controls.Add(this.VaultsComboBox);
            this.Controls.Add(this.StatusLabel);
            this.Controls.Add(this.ServerNameTextBox);
            this.Controls.Add(this.ServerNameLabel);
            this.Controls.Add(this.PortNumberLabel);
            this.Controls.Add(this.PortNumTextBox);
            this.Controls.Add(this.ProtocolLabel);
            this.Controls.Add(this.ProtocolComboBox);
            this.Controls.Add(this.EncryptedConnCheckBox);
            this.Controls.Add(this.ProgressBar);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximumSize = new System.Drawing.Size(600, 650);
            this.MinimumSize = new System.Drawing.Size(600, 650);
            this.Name = "InstallerForm";
            this.Text = "Extension Kit installer";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
