/*
 * Copies host, port, username and password from the Config-namespace settings object of the same
 * name into a settable runtime object, and rejects a null source.
 */
using System;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Common
{
    public class SftpServerSettings
    {
        #region Constructors

        /// <summary>
        /// Values are copied once, so later changes to config do not reach this object.
        /// </summary>
        public SftpServerSettings(Fenleno.ExtensionKit.Modules.DataTransfer.Config.SftpServerSettings config)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config), $"Sftp server settings not configured.");

            Host = config.Host;
            Port = config.Port;
            Username = config.Username;
            Password = config.Password;
        }

        #endregion

        #region Properties

        public string Host { get; set; }

        public int Port { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        #endregion
    }
}
