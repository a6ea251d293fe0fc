/*
 * Settings for importing files from a folder: whether files are deleted after import, and whether
 * and in what form a shortcut is created.
 */
using Fenleno.ExtensionKit.Common.Shortcuts;
using Fenleno.ExtensionKit.Modules.DataTransfer.Common;
using MFiles.VAF.Common;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Import
{
    public class FileImporterFolderSettings
                 : FolderSettings
    {
        /// <summary>
        /// Defaults to true, so deletion after import is on unless it is turned off.
        /// </summary>
        public bool DeleteAfterImport { get; set; } = true;

        public bool CreateShortcut { get; set; }

        public ShortcutType ShortcutType { get; set; }    

        public UrlTargetPlatform ShortcutLinkTargetPlatform { get; set; }

        public MFilesURLType ShortcutLinkAction { get; set; }
    }
}
