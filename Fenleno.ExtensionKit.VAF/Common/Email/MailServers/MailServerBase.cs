using MailKit.Security;
using System;

namespace Fenleno.ExtensionKit.VAF.Common.Email.MailServers
{
    public class MailServerBase
    {
        private string _host;
        private int _port;
        private string _userName;
        private string _password;
        private Security _security;

        /// <summary>
        /// Hostname of server.
        /// </summary>
        public string Host
        {
            get { return _host; }
            set { _host = value; }
        }

        /// <summary>
        /// Port that user account will authenticate against.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        /// <summary>
        /// User account.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        /// <summary>
        /// Authentication password.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        public Security Security
        {
            get { return _security; }
            set { _security = value; }
        }
        #region Methods

        /// <summary>
        /// TLS maps to StartTls, so the connection fails if the server does not offer STARTTLS.
        /// </summary>
        public SecureSocketOptions SecurityToSecureSocketOptions()
        {
            switch( Security )
            {
                case Security.Auto:
                    return SecureSocketOptions.Auto;
                case Security.TLS:
                    return SecureSocketOptions.StartTls;
                case Security.SSL:
                    return SecureSocketOptions.SslOnConnect;
                case Security.None:
                    return SecureSocketOptions.None;
                default:
                    // Values outside the four known options throw here, so Send fails before
                    // connecting instead of picking a default.
                    throw new ArgumentOutOfRangeException( nameof( Security ), $"Unrecognized {nameof( Security )} option {Security}." );
            }
        }

        #endregion Methods
    }
}
