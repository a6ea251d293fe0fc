/*
 * Runs configuration backups for the module. ExecuteInBackground reads the current extension
 * configuration once from the system admin named value storage. It builds one metadata record for
 * the calling user and hands both to an exporter for each enabled target.
 * ConfigurationBackupFilesCleanup asks an exporter for each enabled target to remove expired
 * backups. Exporters are created fresh on every call from the target's destination and settings,
 * and per-target failures are caught and logged as warnings.
 */
using MFiles.VAF.AppTasks;
using MFilesAPI;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Common.VaultModifications;
using Fenleno.ExtensionKit.Module.Modules;
using Fenleno.ExtensionKit.Modules.Insights.Config;
using Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup;
using Fenleno.ExtensionKit.Modules.Insights.ConfigurationExporters;

namespace Fenleno.ExtensionKit.Modules.Insights
{
    public class InsightsModule : BaseModule<Configuration, AdvancedModuleSettings>
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public override ushort EventId => 8280;
        public override string Key => "Insights";
        public override string Name => "Insights";
        public override string Description => "Extension Kit Insights.";

        public InsightsModule(MFiles.VAF.IApplicationLicense license, Configuration config, EnvironmentsConfiguration env, string vaultApplicationClassName, Vault permanentVault, TaskManager taskManager) : base(license, config, env, vaultApplicationClassName, permanentVault, taskManager)
        { }

        /// <summary>
        /// Does nothing without a vault or when the module is disabled. The user ID decides who is
        /// recorded as making the backup.
        /// </summary>
        public void ExecuteInBackground(Vault vault, int currentUserID)
        {
            if (vault is null || !Enabled)
            {
                return;
            }

            try
            {
                if (Config.BackupSettings.Any())
                {
                    ExecuteBackup(Config.BackupSettings, vault, currentUserID);
                }
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Error executing Insights task.");
            }
        }

        private void ExecuteBackup(List<ConfigurationBackupSettings> settings, Vault vault, int currentUserID)
        {
            var configuration = NamedValueStorageOperations.GetValueFromNVS(vault, "configuration", "Fenleno.ExtensionKit.VAF.VaultApplication", MFNamedValueType.MFSystemAdminConfiguration);
            // One metadata record, and so one export GUID, is shared by every target in a run. If
            // the vault GUID string fails to parse, the run ends in ExecuteInBackground's catch.
            var metadata = new ConfigurationMetadata(InsightsHelpers.GetUserInfo(vault, currentUserID), Guid.Parse(vault.GetGUID()!), DateTime.UtcNow);

            // Null and disabled entries are skipped.
            foreach (var backupTarget in settings.Where(s => s?.Enabled ?? false))
            {
                // Each target has its own try, so a failed export, including an unsupported
                // destination, does not stop the others.
                try
                {
                    Log.Debug($"Eexporting configuration backup to {backupTarget?.BackupDestination}...");
                    GetConfigurationBackupExporter(backupTarget, vault).Save(metadata, configuration);
                    // Exporters report most failures by logging and returning, so this message
                    // only means Save returned.
                    Log.Info($"Exported configuration backup to {backupTarget?.BackupDestination}.");
                }
                catch (Exception e)
                {
                    Log.Warn(e, $"Error exporting configuration backup to {backupTarget?.BackupDestination}.");
                }
            };
        }

        /// <summary>
        /// Maps the destination to an exporter and passes only the matching settings block, which
        /// may be null. Any value other than the two enum members throws NotSupportedException,
        /// which the callers' per-target try catches.
        /// </summary>
        private static IConfigurationBackupExporter GetConfigurationBackupExporter(ConfigurationBackupSettings settings, Vault vault)
        {
            switch(settings.BackupDestination)
            {
                case BackupDestination.Vault:
                    return new VaultBackupExporter(settings.SaveToVault, vault);
                case BackupDestination.NamedValueStorage:
                    return new NvsBackupExporter(settings.SaveToNvs, vault);
                default:
                    throw new NotSupportedException("Selected backup destination is not supported.");
            }
        }

        /// <summary>
        /// Mirrors the backup loop. Each enabled target gets a fresh exporter whose Cleanup applies
        /// that target's retention, and a failure in one target is logged before the next is tried.
        /// </summary>
        public void ConfigurationBackupFilesCleanup(Vault vault)
        {
            if (vault is null || !Enabled || Config.BackupSettings is null)
            {
                return;
            }

            foreach (var task in Config.BackupSettings.Where(s => s?.Enabled ?? false))
            {
                if (task?.BackupDestination is not null)
                {
                    try
                    {
                        Log.Trace($"Performing backup cleanup task for {task.BackupDestination}...");
                        GetConfigurationBackupExporter(task, vault).Cleanup();
                        Log.Trace($"Backup cleanup task for {task.BackupDestination} completed successfully.");
                    }
                    catch (Exception e)
                    {
                        Log.Warn(e, $"Error performing backup cleanup task for {task.BackupDestination}.");
                    }
                }
            }
        }
    }
}
