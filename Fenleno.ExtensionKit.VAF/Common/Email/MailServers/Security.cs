/*
 * Socket security choices for a mail server connection.
 */
namespace Fenleno.ExtensionKit.VAF.Common.Email.MailServers
{
    /// <summary>
    /// MimeKit's SecureSocketOptions.
    /// </summary>
    public enum Security
    {
        Auto,
        SSL,
        TLS,
        None
    }
}
