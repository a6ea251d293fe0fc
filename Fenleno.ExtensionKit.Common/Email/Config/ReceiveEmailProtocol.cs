/*
 * Selects IMAP (0) or POP3 (1) for receiving email.
 */
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum ReceiveEmailProtocol
    {
        [EnumMember] IMAP = 0,
        [EnumMember] POP3 = 1
    }
}
