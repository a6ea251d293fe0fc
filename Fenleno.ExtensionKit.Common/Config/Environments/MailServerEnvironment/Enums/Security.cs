/*
 * Lists mail connection security modes with fixed values, and since Auto is zero, an unset field
 * of this type holds Auto.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment.Enums
{
    public enum Security
    {
        /// <summary>
        /// Opportunistic TLS
        /// </summary>
        [EnumMember] Auto = 0,
        [EnumMember] SSL = 1,
        [EnumMember] TLS = 2,
        [EnumMember] None = 3
    }
}
