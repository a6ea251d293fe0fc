/*
 * Collects server and login settings, then runs three background steps in order: connecting to the
 * server fills the vault list, choosing a vault looks up the installed application there and
 * enables Install, and Install uploads the package at AppPath. Each button or selection copies the
 * current control values into an info object and starts a BackgroundWorker. The worker's DoWork
 * passes that object to MFOperations. Its completion handler, raised on the UI thread, updates
 * StatusLabel and the Install button and logs the status. ShowProgressBar and HideProgressBar
 * bracket the connect and install runs.
 */
namespace Fenleno.ExtensionKit.VAF.Installer
{
    using MFilesAPI;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Fenleno.ExtensionKit.VAF.Installer.Models;

    public partial class InstallerForm : Form
    {
        public InstallerForm(string appPath)
        {
            // AppPath is assigned first because AppVersion is derived from it, and the title and
            // description texts below replace the designer's defaults with that version.
            this.AppPath = appPath;
            this.InitializeComponent();
            this.Title.Text = "Extension Kit " + this.AppVersion + " installer";
            this.Description.Text = "Version " + this.AppVersion + " of Extension Kit will be installed to the selected M-Files vault.";
        }

        /// <summary>
        /// FileInfo.Name drops the directory, so "C:\pkg\Kit-3.1.2.zip" gives "Kit-3.1.2.zip".
        /// </summary>
        public string AppFileName => new System.IO.FileInfo(this.AppPath).Name;

        public string AppPath;

        /// <summary>
        /// Matches digit.digit.digit with an optional release-candidate suffix:
        /// "Kit-3.1.2-rc-4.5.zip" gives "3.1.2-rc-4.5". If nothing matches, Regex.Match returns an
        /// empty Value, so the title shows no version.
        /// </summary>
        public string AppVersion => Regex.Match(this.AppFileName, @"\d\.\d\.\d(-rc-\d+\.\d+)?").Value;

        /// <summary>
        /// These defaults mirror the combo boxes' initial texts, so the fields hold matching values
        /// before the user picks anything.
        /// </summary>
        public string SelectedProtocol { get; set; } = "ncalrpc";
        public MFAuthType SelectedAuthType { get; set; } = MFAuthType.MFAuthTypeLoggedOnWindowsUser;
        public string SelectedVault { get; set; } = "";

        /// <summary>
        /// Set when a vault is chosen while a lookup is still running. It is read and cleared by
        /// GetApplicationFromVaultWorker_RunWorkerCompleted.
        /// </summary>
        private bool vaultLookupPending;

        #region Events

        private void ProtocolComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;

            // Selections are matched against the designer's item texts. Local Procedure Call
            // clears the server name, restores the fixed endpoint text in the port box, and turns
            // off encryption.
            if ((string)cb.SelectedItem == "Local Procedure Call")
            {
                this.SelectedProtocol = "ncalrpc";
                this.ServerNameTextBox.Enabled = false;
                this.ServerNameTextBox.Text = string.Empty;
                this.PortNumTextBox.Enabled = false;
                this.PortNumTextBox.Text = "MFServerCommon_F5EE352D-6A03-4866-9988-C69CEA2C39BF";
                this.EncryptedConnCheckBox.Enabled = false;
                this.EncryptedConnCheckBox.Checked = false;
            }
            else if ((string)cb.SelectedItem == "TCP/IP")
            {
                // TCP/IP turns the fields back on and prefills them with localhost and port 2266,
                // which the user may edit.
                this.SelectedProtocol = "ncacn_ip_tcp";
                this.ServerNameTextBox.Enabled = true;
                this.ServerNameTextBox.Text = "localhost";
                this.PortNumTextBox.Enabled = true;
                this.PortNumTextBox.Text = "2266";
                this.EncryptedConnCheckBox.Enabled = true;
                this.EncryptedConnCheckBox.Checked = false;
            }

        }

        private void AuthTypeComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;

            // Each login type turns on only the fields it needs. Fields that are turned off are
            // cleared so their old values are not sent with the connection info.
            if ((string)cb.SelectedItem == "Current Windows user")
            {
                this.SelectedAuthType = MFAuthType.MFAuthTypeLoggedOnWindowsUser;
                this.DomainTextBox.Enabled = false;
                this.DomainTextBox.Text = null;
                this.UserTextBox.Enabled = false;
                this.UserTextBox.Text = null;
                this.PasswordTextBox.Enabled = false;
                this.PasswordTextBox.Text = null;
            }
            else if ((string)cb.SelectedItem == "Specific Windows user")
            {
                this.SelectedAuthType = MFAuthType.MFAuthTypeSpecificWindowsUser;
                this.DomainTextBox.Enabled = true;
                this.UserTextBox.Enabled = true;
                this.PasswordTextBox.Enabled = true;
                // The domain and username are kept as typed, and only the password is reset.
                this.PasswordTextBox.Text = "";
            }
            else if ((string)cb.SelectedItem == "M-Files user")
            {
                this.SelectedAuthType = MFAuthType.MFAuthTypeSpecificMFilesUser;
                this.DomainTextBox.Enabled = false;
                this.DomainTextBox.Text = null;
                this.UserTextBox.Enabled = true;
                this.PasswordTextBox.Enabled = true;
                this.PasswordTextBox.Text = "";
            }
        }

        private void VaultsComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            var cb = sender as ComboBox;

            // When the list has been cleared, SelectedItem is null, so SelectedVault becomes null.
            this.SelectedVault = cb.SelectedItem?.ToString();

            // RunWorkerAsync throws if this worker is still busy, so a vault chosen while a lookup
            // runs is looked up once that lookup completes.
            if (this.GetApplicationVersionBackgroundWorker.IsBusy)
            {
                this.vaultLookupPending = true;
                return;
            }

            // The lookup uses the form's values at this moment, including any edits made since
            // connecting.
            this.GetApplicationVersionBackgroundWorker
                .RunWorkerAsync(new VaultConnInfo(
                    this.SelectedAuthType, this.UserTextBox.Text, this.PasswordTextBox.Text, this.DomainTextBox.Text,
                    this.SelectedProtocol, this.ServerNameTextBox.Text, this.PortNumTextBox.Text, this.EncryptedConnCheckBox.Checked,
                    this.SelectedVault));
        }


        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void InstallBtn_Click(object sender, EventArgs e)
        {
            // Install is enabled only after a vault lookup has completed without error.
            this.ShowProgressBar("Installing application...");

            this.InstallApplicationBackgroundWorker
                .RunWorkerAsync(new AppInstallInfo(
                    this.SelectedAuthType, this.UserTextBox.Text, this.PasswordTextBox.Text, this.DomainTextBox.Text,
                    this.SelectedProtocol, this.ServerNameTextBox.Text, this.PortNumTextBox.Text, this.EncryptedConnCheckBox.Checked,
                    this.SelectedVault, this.AppPath, this.AppFileName, this.AppVersion));
        }

        private void ConnectToServerBtn_Click(object sender, EventArgs e)
        {
            this.ShowProgressBar("Connecting to vault...");

            this.ConnectBackgroundWorker
                .RunWorkerAsync(new ServerConnInfo(
                    this.SelectedAuthType, this.UserTextBox.Text, this.PasswordTextBox.Text, this.DomainTextBox.Text,
                    this.SelectedProtocol, this.ServerNameTextBox.Text, this.PortNumTextBox.Text, this.EncryptedConnCheckBox.Checked));
        }

        #endregion

        #region Background workers

        private void ConnectToServerWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // The result is read as an MFilesServerApplication in
            // ConnectToServerWorker_RunWorkerCompleted.
            e.Result = MFOperations.Connect((ServerConnInfo)e.Argument, worker, e);
        }

        private void GetApplicationFromVaultWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            // The result is read as a CustomApplication, or null meaning the application is not
            // installed.
            e.Result = MFOperations.GetApplication((VaultConnInfo)e.Argument, worker, e);
        }

        private void InstallApplicationBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = sender as BackgroundWorker;

            e.Result = MFOperations.InstallApplication((AppInstallInfo)e.Argument, worker, e);
        }

        private void ConnectToServerWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.HideProgressBar();
            // Every connect attempt empties the vault list and disables Install, so a vault must
            // be chosen and looked up again before installing.
            this.VaultsComboBox.Items.Clear();
            this.InstallBtn.Enabled = false;

            if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show(e.Error.Message);
                this.StatusLabel.Text = "";
            }
            else if (e.Cancelled)
            {
                this.StatusLabel.Text = "Canceled.";
            }
            else
            {
                // Online vault names are sorted with the default string ordering before they fill
                // the list.
                string[] vaultNames = (e.Result as MFilesServerApplication)
                    .GetOnlineVaults()
                    ?.Cast<VaultOnServer>()
                    ?.Select(v => v.Name)
                    .OrderBy(n => n)
                    .ToArray();

                this.VaultsComboBox.Items.AddRange(vaultNames);

                this.StatusLabel.Text = "Connected.";
            }

            // The final status is logged, which is empty after an error because the message box
            // shows the error instead.
            Log.Write(this.StatusLabel.Text);
        }

        private void GetApplicationFromVaultWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.HideProgressBar();

            // This result belongs to an earlier vault, so it is discarded. IsBusy is already false
            // here, so calling the selection handler again starts a lookup for the vault chosen
            // now.
            if (this.vaultLookupPending)
            {
                this.vaultLookupPending = false;
                this.VaultsComboBox_SelectedValueChanged(this.VaultsComboBox, EventArgs.Empty);
                return;
            }

            if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show(e.Error.Message);
                this.StatusLabel.Text = "";
                this.InstallBtn.Enabled = false;
            }

            else if (e.Cancelled)
            {
                this.StatusLabel.Text = "Canceled.";
                // Cancellation still allows installing.
                this.InstallBtn.Enabled = true;
            }

            else if (e.Result as CustomApplication == null)
            {
                this.StatusLabel.Text = "Extension Kit is not currently installed in vault.";
                this.InstallBtn.Enabled = true;
            }
            else
            {

                var application = e.Result as CustomApplication;

                this.StatusLabel.Text = "Extension Kit version " + application.Version + " is currently installed in vault.";
                // A parseable version below 3.1.0 adds the warning: "3.0.9" adds it, and "3.1.0"
                // does not. "3.1.0-rc-1.2" cannot be parsed by Version.TryParse, so it adds no
                // warning.
                var isOlder = Version.TryParse(application.Version, out var installedAppVersion)
                    && installedAppVersion < Version.Parse("3.1.0");
                if (isOlder)
                {
                    this.StatusLabel.Text += "\nPlease disable Auto Properties and Document Approval modules before installing.";
                }
                this.InstallBtn.Enabled = true;
            }

            Log.Write(this.StatusLabel.Text);
        }

        private void InstallApplicationBackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.HideProgressBar();
            // After any install attempt, Install stays disabled until a vault is looked up again.
            this.InstallBtn.Enabled = false;

            if (e.Error != null)
            {
                System.Windows.Forms.MessageBox.Show(e.Error.Message);
                this.StatusLabel.Text = "Error in installation.";
            }
            else if (e.Cancelled)
            {
                this.StatusLabel.Text = "Installation canceled.";
            }
            else
            {
                // A null result is reported as "Not installed." and is not treated as an error.
                this.StatusLabel.Text = (e.Result as CustomApplication == null) ? "Not installed." :
                "Extension Kit version " + (e.Result as CustomApplication).Version + " installed in vault.";
            }

            Log.Write(this.StatusLabel.Text);
        }
        #endregion

        /// <summary>
        /// The marquee and StatusLabel share one position, so the status is shown again only once
        /// the progress display is hidden.
        /// </summary>
        private void HideProgressBar()
        {
            this.ProgressLabel.Text = "";
            this.ProgressLabel.Hide();
            this.ProgressBar.Hide();
            this.StatusLabel.Show();
        }

        private void ShowProgressBar(string message)
        {
            // The status text is cleared so it does not show through under the marquee placed at
            // the same spot.
            this.StatusLabel.Text = "";
            this.ProgressLabel.Text = message;
            this.ProgressLabel.Show();
            this.ProgressBar.Show();
        }
    }
}
