// VaultHost: what the server does with a vault application, through the public entry points of the
// MFiles.VAF stand-in only (install, start, configuration save + validation, task queues, dashboard).
// The application is the real Fenleno.ExtensionKit.VAF.VaultApplication (no subclass, so its type name,
// configuration namespace and task queue ids stay those the server would use).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;

namespace Fenleno.VaultHost
{
    public class HostedApplication
    {
        public Fenleno.ExtensionKit.VAF.VaultApplication App { get; } = new Fenleno.ExtensionKit.VAF.VaultApplication();
        private Vault vault;

        public void InstallAndStart(Vault vault, TextWriter output)
        {
            this.vault = vault;
            App.Install(vault);
            App.StartOperations(vault);
        }

        /// <summary>Saves the configuration as the admin would, lets the application read it, returns the validation findings.</summary>
        public IEnumerable<ValidationFinding> ApplyConfiguration(string json)
            => App.SetConfiguration(json) ?? new List<ValidationFinding>();

        /// <summary>Validates the current configuration again (as the admin's "validate" does).</summary>
        public IEnumerable<ValidationFinding> ValidateConfiguration()
            => App.ValidateConfiguration(App.ConfigurationJson ?? "{}") ?? new List<ValidationFinding>();

        /// <summary>Runs every due task of every queue; prints each and returns how many ran.</summary>
        public int RunTaskQueues(TextWriter output)
        {
            var ran = App.ProcessTaskQueues();
            foreach (var t in ran)
                output.WriteLine($"  task {t.QueueID}/{t.TaskType} {t.TaskID}: {t.State} {t.Result} {t.Error}");
            return ran.Count;
        }

        public void PrintQueues(TextWriter output)
        {
            output.WriteLine("Task queues:");
            foreach (var t in App.TaskManager?.GetAllTasks() ?? new List<MFiles.VAF.AppTasks.ApplicationTaskInfo>())
                output.WriteLine($"  {t.QueueID}/{t.TaskType} {t.TaskID}: {t.State} {t.Result} {t.Error}");
        }

        /// <summary>Errors the After* handlers threw (they do not stop the operation); printed and cleared.</summary>
        public void PrintMessages(TextWriter output)
        {
            foreach (var e in App.HandlerErrors)
                output.WriteLine("  handler error: " + e);
            App.HandlerErrors.Clear();
        }

        public string Dashboard() => App.GetDashboardContent(new ConfigurationRequestContext(vault, vault.CurrentLoggedInUserID));
    }
}
