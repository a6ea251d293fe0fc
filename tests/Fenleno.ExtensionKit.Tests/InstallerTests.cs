/*
 * Drives the installer's MFOperations through the same calls its form makes: connect to a server,
 * list vaults, look up the application in a vault, and install an application package. The test
 * registers a vault with a unique name and builds a minimal .mfappx zip with appdef.xml. It then
 * uses one set of connection settings for each step in order: connect, check that no application
 * exists, install, and read the installed version back. Finally it checks that a connection to an
 * unresolvable TCP/IP server name fails with that name in the exception message.
 */
namespace Fenleno.ExtensionKit.Tests
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using Fenleno.ExtensionKit.VAF.Installer;
    using Fenleno.ExtensionKit.VAF.Installer.Models;
    using MFilesAPI;
    using Xunit;

    public class InstallerTests
    {
        [Fact]
        public void MFOperations_ListsVaults_InstallsApplication_AndFailsOnUnknownServer()
        {
            var vaultName = "Installer test vault " + Guid.NewGuid().ToString("N");
            // The unique name lets the assertion find this vault among any others already
            // registered.
            MFilesServerApplication.RegisterVault(new Vault(vaultName, Guid.NewGuid().ToString("B").ToUpperInvariant()));

            // An application file like the one the window is started with: a zip holding appdef.xml.
            var dir = Path.Combine(Path.GetTempPath(), "installer-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "pkg"));
            File.WriteAllText(Path.Combine(dir, "pkg", "appdef.xml"),
                "<application><guid>{" + MFOperations.ExtensionKitGuid + "}</guid><name>Extension Kit</name><version>3.2.0</version></application>");
            var appPath = Path.Combine(dir, "Fenleno.ExtensionKit.VAF-3.2.0.mfappx");
            // CreateFromDirectory leaves out the pkg folder itself, so appdef.xml sits at the root
            // of the archive.
            ZipFile.CreateFromDirectory(Path.Combine(dir, "pkg"), appPath);

            // The form's defaults: local procedure call, current Windows user.
            const string protocol = "ncalrpc", server = "", port = "MFServerCommon_F5EE352D-6A03-4866-9988-C69CEA2C39BF";
            var auth = MFAuthType.MFAuthTypeLoggedOnWindowsUser;
            var worker = new BackgroundWorker();

            // Null user name, password and domain, because the logged-on Windows user
            // authenticates.
            var serverInfo = new ServerConnInfo(auth, null, null, null, protocol, server, port, false);
            var connected = MFOperations.Connect(serverInfo, worker, new DoWorkEventArgs(serverInfo));
            Assert.Contains(vaultName, connected.GetOnlineVaults().Cast<VaultOnServer>().Select(v => v.Name));

            var vaultInfo = new VaultConnInfo(auth, null, null, null, protocol, server, port, false, vaultName);
            // Before the install the vault has no such application, so the lookup returns null.
            Assert.Null(MFOperations.GetApplication(vaultInfo, worker, new DoWorkEventArgs(vaultInfo)));

            var installInfo = new AppInstallInfo(auth, null, null, null, protocol, server, port, false, vaultName,
                appPath, Path.GetFileName(appPath), "3.2.0");
            Assert.Equal("3.2.0", MFOperations.InstallApplication(installInfo, worker, new DoWorkEventArgs(installInfo)).Version);
            // A second lookup after the install shows the application now exists in the vault,
            // with version 3.2.0.
            Assert.Equal("3.2.0", MFOperations.GetApplication(vaultInfo, worker, new DoWorkEventArgs(vaultInfo)).Version);

            // TCP/IP to a server name the stand-in does not know: the exception the form shows in its message box.
            var unknown = new ServerConnInfo(auth, null, null, null, "ncacn_ip_tcp", "mfiles.example.invalid", "2266", false);
            // ThrowsAny also accepts derived exception types, so the test does not depend on the
            // exact type thrown.
            var error = Assert.ThrowsAny<Exception>(() => MFOperations.Connect(unknown, worker, new DoWorkEventArgs(unknown)));
            Assert.Contains("mfiles.example.invalid", error.Message);

            Directory.Delete(dir, true);
        }
    }
}
