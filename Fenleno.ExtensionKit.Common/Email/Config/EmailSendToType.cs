/*
 * Chooses between sending a single email (0) and separate emails (1).
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum EmailSendToType
    {
        [EnumMember] SingleEmail = 0,
        [EnumMember] SeparateEmails = 1
    }
}
