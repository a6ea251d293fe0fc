/*
 * Object import settings that add a delete-after-import flag, true by default, to the shared
 * object path layout.
 */
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    public class ObjectImporterFolderSettings
                 : ObjectTransferFolderSettings
    {
        public bool DeleteAfterImport { get; set; } = true;
    }
}
