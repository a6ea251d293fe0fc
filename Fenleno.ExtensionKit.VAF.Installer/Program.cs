namespace Fenleno.ExtensionKit.VAF.Installer
{
    using System;
    using System.Windows.Forms;

    internal static class Program
    {
        /// <summary>
        /// Starts the installer window for the application file given on the command line.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // No M-Files server runs here: FENLENO_INSTALLER_DEMO_VAULT names one in-memory demo vault on localhost.
            var demoVault = Environment.GetEnvironmentVariable("FENLENO_INSTALLER_DEMO_VAULT");
            if (!string.IsNullOrEmpty(demoVault))
            {
                MFilesAPI.MFilesServerApplication.RegisterVault(new MFilesAPI.Vault(demoVault, Guid.NewGuid().ToString("B").ToUpperInvariant()));
            }

            Application.EnableVisualStyles();
            Application.Run(new InstallerForm(args[0]));
        }
    }
}
