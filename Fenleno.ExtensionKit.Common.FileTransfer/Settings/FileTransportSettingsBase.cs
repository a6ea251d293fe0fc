using System;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.FileTransfer.Config;
using Fenleno.ExtensionKit.Common.FileTransfer.Enums;

namespace Fenleno.ExtensionKit.Common.FileTransfer.Settings
{
    /// <summary>
    /// Base class for file transport settings shared between import and export operations.
    /// </summary>
    public abstract class FileTransportSettingsBase
    {
        /// <summary>
        /// Gets or sets the transport type selected for the operation.
        /// </summary>
        public TransportType TransportType { get; set; }

        /// <summary>
        /// Gets or sets the SFTP server settings (used when <see cref="TransportType"/> is <see cref="TransportType.Sftp"/>).
        /// </summary>
        public SftpServerSettings? SftpServerSettings { get; set; }

        /// <summary>
        /// Gets or sets the authentication settings for FileShare access.
        /// </summary>
        public FileShareAuthentication? FileShareSettings { get; set; }

        /// <summary>
        /// Initializes settings with defaults.
        /// </summary>
        protected FileTransportSettingsBase()
        {
        }

        /// <summary>
        /// Initializes settings from a transfer configuration.
        /// </summary>
        /// <param name="config">Agent configuration derived from <see cref="TransferBase"/>.</param>
        protected FileTransportSettingsBase(TransferBase? config)
        {
            // A null config and a config with no transport type both end up here, and both throw
            // ArgumentNullException.
            TransportType = config?.TransportType ?? 
                            throw new ArgumentNullException(nameof(config), "File transport not configured.");

            // Sftp is the only supported transport; any other value reaches the exception below.
            if (TransportType == TransportType.Sftp)
            {
                // config cannot be null here because the null case already threw above. The
                // settings object is assigned as is, so it may still be null.
                SftpServerSettings = config.SftpServerSettings;
                return;
            }

            // FileShareSettings is never filled from config on this path.
            throw new FileTransferException("Invalid transport type.");
        }
    }
}
