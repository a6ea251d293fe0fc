/*
 * Lists the choices for outgoing authentication, the mail receive protocol, and a mail server
 * connection's transport security.
 */
namespace Fenleno.ExtensionKit.Common.Email.Config
{
    public enum AuthenticationType { UserCredentials, Office365OAuth }

    public enum ReceiveEmailProtocol { IMAP, POP3 }
}

namespace Fenleno.ExtensionKit.Common.Email.MailServers
{
    public enum Security
    {
        Auto,
        SSL,
        TLS,
        None
    }
}
