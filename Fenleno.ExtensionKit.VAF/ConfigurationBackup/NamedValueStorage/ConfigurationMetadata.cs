/*
 * Describes one backup: who made it, which vault it came from, its creation time (passed to the
 * NvsValue base) and a backup ID that is stored next to the configuration.
 */
using System;
using Fenleno.ExtensionKit.Common.NamedValueStorage;

namespace Fenleno.ExtensionKit.VAF.ConfigurationBackup.NamedValueStorage
{
    public class ConfigurationMetadata : NvsValue
    {
        public ConfigurationMetadata(UserMetadata user, Guid vaultGuid, DateTime createdTimestamp) : base(createdTimestamp)
        {
            User = user;
            VaultGuid = vaultGuid;
            // A new GUID per instance, so each backup run gets distinct storage keys and object
            // titles.
            ExportGuid = Guid.NewGuid();
        }

        /// <summary>
        /// Id of the backup
        /// </summary>
        public Guid ExportGuid { get; set; }

        /// <summary>
        /// Information of exporter's user
        /// </summary>
        public UserMetadata User { get; set; }

        public Guid VaultGuid { get; set; }
    }

    public class UserMetadata
    {
        public UserMetadata(string fullname, string username, string email, int userId)
        {
            FullName = fullname;
            Username = username;
            Email = email;
            UserId = userId;
        }

        public string FullName { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public int UserId { get; set; }
    }
}
