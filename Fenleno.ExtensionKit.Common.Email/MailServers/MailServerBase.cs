using MailKit.Security;

namespace Fenleno.ExtensionKit.Common.Email.MailServers
{
    /// <summary>
    /// Base class for mail server (inbox and smtp).
    /// </summary>
    public class MailServerBase
    {
         public string Host { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public Security Security { get; set; }

        /// <exception cref="System.ArgumentOutOfRangeException" />
        public SecureSocketOptions SecurityToSecureSocketOptions()
        {
            switch (Security)
            {
                case Security.Auto:
                    return SecureSocketOptions.Auto;
                case Security.TLS:
                    // TLS requires STARTTLS, so the connection fails if the server does not offer
                    // it.
                    return SecureSocketOptions.StartTls;
                case Security.SSL:
                    return SecureSocketOptions.SslOnConnect;
                case Security.None:
                    return SecureSocketOptions.None;
                default:
                    // Any value outside the four mapped options throws rather than falling back to
                    // an unencrypted connection.
                    throw new System.ArgumentOutOfRangeException(nameof(Security), $"Unrecognized Security option {Security}.");
            }
        }
    }
}
