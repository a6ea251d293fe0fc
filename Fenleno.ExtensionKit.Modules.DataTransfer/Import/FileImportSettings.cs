using MFiles.VAF.Common;
using MFilesAPI;
using System;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Shortcuts;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    public class FileImportSettings : FileTransportSettings
    {
        #region Properties

        /// <summary>
        /// Defaults to true, so files are removed after import unless configuration says otherwise.
        /// </summary>
        private bool deleteAfterImport = true;

        /// <summary>
        /// If true, delete file after successful import.
        /// </summary>
        public bool DeleteAfterImport
        {
            get { return this.deleteAfterImport; }
            set { this.deleteAfterImport = value; }
        }

        /// <summary>
        /// Off by default; shortcut type and link settings matter only when this is true.
        /// </summary>
        private bool createShortcut = false;

        /// <summary>
        /// If true, create a shortcut to the imported file.
        /// </summary>
        public bool CreateShortcut
        {
            get { return this.createShortcut; }
            set { this.createShortcut = value; }
        }

        private ShortcutType shortcutType;

        /// <summary>
        /// If CreateShortcut is true, create a shortcut of the specified type.
        /// </summary>
        public ShortcutType ShortcutType
        {
            get { return this.shortcutType; }
            set { this.shortcutType = value; }
        }

        private UrlTargetPlatform shortcutLinkTargetPlatform;
        /// <summary>
        /// If ShortcutType is Url, this is the target platform.
        /// </summary>
        public UrlTargetPlatform ShortcutLinkTargetPlatform
        {
            get { return this.shortcutLinkTargetPlatform; }
            set { this.shortcutLinkTargetPlatform = value; }
        }

        private MFilesURLType shortcutLinkAction;
        /// <summary>
        /// If ShortcutType is Url, this is the action.
        /// </summary>
        public MFilesURLType ShortcutLinkAction
        {
            get { return this.shortcutLinkAction; }
            set { this.shortcutLinkAction = value; }
        }
        
        private FileUpdateBehavior fileUpdateBehavior;
        /// <summary>
        /// How files are updated in the destination vault.
        /// </summary>
        public FileUpdateBehavior FileUpdateBehavior
        {
            get { return fileUpdateBehavior; }
            set { fileUpdateBehavior = value; }
        }

        private ErrorHandlingBehaviour propertyErrorHandlingBehaviour;
        /// <summary>
        /// Indicates whether to treat errors processing property values as non-fatal.
        /// </summary>
        public ErrorHandlingBehaviour PropertyErrorHandlingBehaviour
        {
            get { return propertyErrorHandlingBehaviour; }
            // Settable only within the assembly, so the error handling follows configuration
            // rather than outside callers.
            internal set { propertyErrorHandlingBehaviour = value; }
        }

        #endregion
        #region Folders


        private DataTransferFolderStructure folderStructure;
        public DataTransferFolderStructure FolderStructure
        {
            get { return folderStructure; }
            set { folderStructure = value; }
        }

        #endregion
        #region Import

        ImportAsType importAs;

        /// <summary>
        /// The mapping type that this importer will use.
        /// </summary>
        public ImportAsType ImportAs
        {
            get { return importAs; }
            set { importAs = value; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Leaves every setting at its default, with deletion after import on and shortcuts off.
        /// </summary>
        public FileImportSettings()
        {

        }

        /// <summary>
        /// The base constructor receives config before the null check here, so a null config
        /// reaches the base first.
        /// </summary>
        public FileImportSettings(Config.Import config) : base(config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config), "Imports not configured.");
            }

            // ShortcutType, ShortcutLinkTargetPlatform and ShortcutLinkAction are not copied from
            // config and keep their default values.
            this.CreateShortcut = config.CreateShortcut;
            this.FolderStructure = config.FolderStructure;
            this.DeleteAfterImport = config.DeleteAfterImport;
            this.ImportAs = config.ImportAs;
            this.FileUpdateBehavior = config.FileUpdateBehavior;
            // Decides whether a single failing property aborts the whole import or is just logged.
            this.PropertyErrorHandlingBehaviour = config.PropertyErrorHandlingBehaviour;
        }

        #endregion
    }
}
