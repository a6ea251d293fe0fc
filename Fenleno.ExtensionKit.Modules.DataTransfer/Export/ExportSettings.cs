using System;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Export
{
    /// <summary>
    /// Provides settings for the operations of JSON exporters.
    /// </summary>
    public class ExportSettings : ObjectTransferSettings
    {
        /// <summary>
        /// Determines wether pre-existing files should be <b>overwritten</b> in case the export resulted in a <b>filename conflict</b>.
        /// </summary>
        public bool Overwrite { get; set; }

        /// <summary>
        /// Determines wether the objects should be <b>deleted</b> after being <b>successfully exported</b>.
        /// </summary>
        public bool DeleteAfterExport { get; set; }

        /// <summary>
        /// Determines wether the objects should be <b>permanently deleted</b> after being <b>successfully exported</b>.
        /// </summary>
        public bool DestroyAfterExport { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ExportSettings"/> class.
        /// </summary>
        public ExportSettings() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportSettings"/> class for the specified <see cref="Config.Export"/>.
        /// </summary>
        /// <param name="config">The export configuration.</param>
        public ExportSettings(Config.Export config) : base(config)
        {
            // The base constructor has already received this config before this null check runs.
            if (config == null)
                throw new ArgumentNullException(nameof(config), "Export not configured.");

            Overwrite = config.Overwrite;
            // DeleteObjectAfterExport is mapped to two flags that can never both be true: Delete
            // sets only DeleteAfterExport, Destroy sets only DestroyAfterExport, and any other
            // mode sets neither.
            DeleteAfterExport = config.DeleteObjectAfterExport == DeleteMode.Delete;
            DestroyAfterExport = config.DeleteObjectAfterExport == DeleteMode.Destroy;
        }
    }
}
