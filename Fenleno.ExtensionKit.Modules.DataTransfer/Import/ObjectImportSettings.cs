using System;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    /// <summary>
    /// Provides settings for the operations of JSON importers.
    /// </summary>
    public class ObjectImportSettings : ObjectTransferSettings
    {
        /// <summary>
        /// Determines wether the file should be <b>permanently deleted</b> after being <b>successfully read</b>.
        /// </summary>
        public bool DeleteAfterImport { get; set; }

        /// <summary>
        /// Determines the action to be carried out in case of an object file being detected by the process.
        /// </summary>
        public FileUpdateBehavior FileUpdateBehavior { get; set; }

        /// <summary>
        /// Determines the action to be carried out in case of a property import failing.
        /// </summary>
        public ErrorHandlingBehaviour PropertyErrorHandlingBehavior { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectImportSettings"/> class.
        /// </summary>
        public ObjectImportSettings() { }
        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectImportSettings"/> class for the specified <see cref="Config.Import"/>.
        /// </summary>
        /// <param name="config">The import configuration.</param>
        public ObjectImportSettings(Config.Import config) : base(config)
        {
            // The base constructor has already run with this config by the time this check is
            // reached, so a null config fails here only if the base accepts null.
            if (config == null)
                throw new ArgumentNullException(nameof(config), "Import not configured.");

            // These three values are copied once at construction; later changes to the config
            // object do not reach an existing settings instance.
            DeleteAfterImport = config.DeleteAfterImport;
            FileUpdateBehavior = config.FileUpdateBehavior;
            // The config member is spelled "Behaviour" while this property is spelled "Behavior".
            PropertyErrorHandlingBehavior = config.PropertyErrorHandlingBehaviour;
        }
    }
}
