/*
 * Defines the Insights module's configuration. On top of the base module settings it holds a list
 * of backup targets, and InsightsModule runs a backup or cleanup for each enabled entry.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Environments;
using Fenleno.ExtensionKit.Module.Config;
using Fenleno.ExtensionKit.Module.GlobalEvents;
using Fenleno.ExtensionKit.Modules.Insights.Config.ConfigurationBackup;

namespace Fenleno.ExtensionKit.Modules.Insights.Config
{
    /// <summary>
    /// Configuration.
    /// </summary>
	[DataContract]
    public class Configuration : EKModuleConfig<AdvancedModuleSettings>
    {
        /// <summary>
        /// Defaults to an empty list, so a fresh configuration runs no backup.
        /// </summary>
        [DataMember(Order = 10, Name = "BackupSettings")]
        [JsonConfEditor(Label = "Configuration backup settings", IsRequired = false, ChildName = "Configuration backup", HelpText = "Configuration backup settings.")]
        public List<ConfigurationBackupSettings> BackupSettings { get; set; } = new();
    }
}
