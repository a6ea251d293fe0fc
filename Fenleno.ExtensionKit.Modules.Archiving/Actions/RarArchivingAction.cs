/*
 * Extracts RAR archives through Aspose.Zip, using a decryption password that is fixed when the
 * instance is constructed. Creating a RAR archive throws NotSupportedException.
 */
using Aspose.Zip.Rar;
using System;
using System.IO;
using Fenleno.ExtensionKit.Modules.Archiving.Actions.Base;

namespace Fenleno.ExtensionKit.Modules.Archiving.Actions
{
    public class RarArchivingAction : IArchivingAction
    {
        private readonly RarArchiveLoadOptions _loadOptions;

        public string Extension => "rar";
        public RarArchivingAction(bool passwordProtect, string password = null) 
        {
            // A null or whitespace password counts as no password, so the load options carry no
            // DecryptionPassword even when protection was requested.
            if(!passwordProtect || string.IsNullOrWhiteSpace(password))
            {
                _loadOptions = new RarArchiveLoadOptions();
                return;
            }

            _loadOptions = new RarArchiveLoadOptions { DecryptionPassword = password };
        }

        public FileInfo CompressFiles(DirectoryInfo files, FileInfo targetArchive)
        {
            throw new NotSupportedException("Creating rar archives is not supported.");
        }

        public DirectoryInfo UnCompressFile(FileInfo sourceArchiveInfo, DirectoryInfo targetDirectory)
        {
            // The archive is disposed before returning, so the source file is released by the time
            // the caller gets the target directory.
            using (var rarArchiveInfo = new RarArchive(sourceArchiveInfo.FullName, _loadOptions))
            {
                rarArchiveInfo.ExtractToDirectory(targetDirectory.FullName);
            }

            return targetDirectory;
        }
    }
}
