/*
 * Selects mail server authentication by user credentials or Office 365 OAuth, serialized by name.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Environments.MailServerEnvironment.Enums
{
    public enum AuthenticationType
    {
        [EnumMember] UserCredentials = 0,
        [EnumMember] Office365OAuth = 1
    }
}
