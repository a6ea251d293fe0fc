/*
 * Records who made a backup, in which vault and when. The timestamp goes to the NvsValue base, and
 * each instance gets a new export GUID that names its storage keys.
 */
using System;
using Fenleno.ExtensionKit.Common.NamedValueStorage;
using Fenleno.ExtensionKit.Modules.Insights.NamedValueStorage;

namespace Fenleno.ExtensionKit.Modules.Insights
{
    public class ConfigurationMetadata : NvsValue
    {
        public Guid ExportGuid { get; set; }
        public UserMetadata User { get; set; }
        public Guid VaultGuid { get; set; }
        public ConfigurationMetadata(UserMetadata user, Guid vaultGuid, DateTime createdTimestamp) : base(createdTimestamp)
        {
            User = user;
            VaultGuid = vaultGuid;
            ExportGuid = Guid.NewGuid();
        }
    }
}
