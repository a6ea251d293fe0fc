/*
 * Holds the options a file import runs with, copied from either a complex or a simple import
 * configuration. FileImporter reads them for each identifier to choose the folder layout, the
 * object form, shortcut creation and deletion of source files. A simple configuration always
 * yields a flat folder structure and single-file documents, whatever else it holds.
 */
using MFiles.VAF.Common;
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Common.Shortcuts;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import;
using MFilesAPI;
using System;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportSettings
{
  public class FileImportSettings : FileTransportSettings
  {
    /// <summary>
    /// Leaves every option at its default, so DeleteAfterImport starts as true and all other
    /// options keep their type defaults until they are set.
    /// </summary>
    public FileImportSettings() 
    {
    }

    /// <summary>
    /// The configuration goes to the base constructor first, so the null check below runs only
    /// after the base has already received it.
    /// </summary>
    public FileImportSettings(ComplexImportConfiguration config) : base(config)
    {
		  if (config == null)
		  {
			  throw new ArgumentNullException(nameof(config), "Imports not configured.");
		  }
		  CreateShortcut = config.CreateShortcut;
		  DeleteAfterImport = config.DeleteAfterImport;
		  FileUpdateBehavior = config.FileUpdateBehavior;
		  FolderStructure = config.FolderStructure;
		  PropertyErrorHandlingBehaviour = config.PropertyErrorHandlingBehaviour;
		  ImportAs = config.ImportAs;
		  FileEncryption = config.FileEncryption;
    }

	  /// <summary>
	  /// Uses the parameterless base constructor, so the simple configuration reaches the base
	  /// settings only through the options copied below.
	  /// </summary>
	  public FileImportSettings(SimpleImportConfiguration config)
	  {
		  if (config == null)
		  {
			  throw new ArgumentNullException(nameof(config), "Imports not configured.");
		  }
		  CreateShortcut = config.CreateShortcut;
		  DeleteAfterImport = config.DeleteAfterImport;
		  FileUpdateBehavior = config.FileUpdateBehavior;
		  FolderStructure = DataTransferFolderStructure.Flat;
		  PropertyErrorHandlingBehaviour = config.PropertyErrorHandlingBehaviour;
		  ImportAs = ImportAsType.SingleFileDocument;
		  FileEncryption = config.FileEncryption;
    }

    public bool CreateShortcut { get; set; }

    public ShortcutType ShortcutType { get; set; }

    public UrlTargetPlatform ShortcutLinkTargetPlatform { get; set; }

    public MFilesURLType ShortcutLinkAction { get; set; }

    public FileUpdateBehavior FileUpdateBehavior { get; set; }

    public ErrorHandlingBehaviour PropertyErrorHandlingBehaviour { get; internal set; }

    public DataTransferFolderStructure FolderStructure { get; set; }

    public ImportAsType ImportAs { get; set; }

    public FileEncryption FileEncryption { get; set; }

    public bool DeleteAfterImport { get; set; } = true;
  }
}
