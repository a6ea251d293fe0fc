/*
 * Adds an overwrite choice for export to the shared object path layout.
 */
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using System.IO;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Export
{
    public class ExportFolderSettings
                 : ObjectTransferFolderSettings
    {
        private bool m_overwrite;

        public bool Overwrite
        {
            get => m_overwrite;
            set => m_overwrite = value;
        }

        /// <summary>
        /// Create replaces an existing file, while CreateNew makes opening fail when the file
        /// already exists.
        /// </summary>
        public FileMode FileMode => Overwrite ? FileMode.Create : FileMode.CreateNew;
    }
}
