/*
 * Has the same two members and values as EmailSendToType, for single or separate emails.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum EmailType
    {
        [EnumMember] SingleEmail = 0,
        [EnumMember] SeparateEmails = 1
    }
}
