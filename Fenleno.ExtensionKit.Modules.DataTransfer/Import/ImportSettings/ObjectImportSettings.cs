/*
 * Holds the options an object import runs with, copied from a complex import configuration on top
 * of the base object transfer settings: source file deletion, file update behaviour, property
 * error handling and encryption.
 */
using Fenleno.ExtensionKit.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Rules;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Common;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Import;
using System;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import.ImportSettings
{
  public class ObjectImportSettings : ObjectTransferSettings
  {
    public ObjectImportSettings() : base()
    {
    }

    public ObjectImportSettings(ComplexImportConfiguration config) : base(config)
    {
      // A null config makes this comparison true, so the constructor throws, after the base
      // constructor has already received the config.
      if (config?.FileUpdateBehavior == null)
      {
        throw new ArgumentNullException(nameof(config), "Import not configured.");
      }

      DeleteAfterImport = config.DeleteAfterImport;
      FileUpdateBehavior = config.FileUpdateBehavior;
      PropertyErrorHandlingBehavior = config.PropertyErrorHandlingBehaviour;
      FileEncryption = config.FileEncryption;
    }

    public bool DeleteAfterImport { get; set; }

    public FileUpdateBehavior FileUpdateBehavior { get; set; }

    public ErrorHandlingBehaviour PropertyErrorHandlingBehavior { get; set; }

    public FileEncryption FileEncryption { get; set; }
  }
}
