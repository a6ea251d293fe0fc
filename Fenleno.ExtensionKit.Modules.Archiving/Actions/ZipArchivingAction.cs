/*
 * Creates and extracts ZIP archives with Aspose.Zip. The constructor turns the password flag,
 * password and ZipEncryptionType into two objects: entry settings, used when writing, and load
 * options, used when reading. Both are built from the same password, so an instance can read back
 * the archives it writes. Without a usable password, both objects are plain and no encryption or
 * decryption is applied.
 */
using Aspose.Zip;
using Aspose.Zip.Saving;
using System.IO;
using Fenleno.ExtensionKit.Modules.Archiving.Actions.Base;
using Fenleno.ExtensionKit.Modules.Archiving.Enums;

namespace Fenleno.ExtensionKit.Modules.Archiving.Actions
{
    public class ZipArchivingAction : IArchivingAction
    {
        private readonly ArchiveEntrySettings _archiveEntrySettings;
        private readonly ArchiveLoadOptions _archiveLoadOptions;

        public string Extension => "zip";

        public ZipArchivingAction(bool passwordProtect, string password = null, ZipEncryptionType encryptionType = ZipEncryptionType.Traditional)
        {
            // A null or whitespace password disables protection even when passwordProtect is true,
            // matching the 7z and Rar actions.
            if (!passwordProtect || string.IsNullOrWhiteSpace(password))
            {
                _archiveEntrySettings = new ArchiveEntrySettings(null, null);
                _archiveLoadOptions = new ArchiveLoadOptions();
                return;
            }


            EncryptionSettings encryption;
            // For example, AES256 yields AES encryption with a 256-bit key. Traditional, and any
            // value outside the three AES members, falls through to the default branch and uses
            // traditional ZIP encryption.
            switch (encryptionType)
            {
                case ZipEncryptionType.AES128:
                    encryption = new AesEcryptionSettings(password, EncryptionMethod.AES128);
                    break;
                case ZipEncryptionType.AES192:
                    encryption = new AesEcryptionSettings(password, EncryptionMethod.AES192);
                    break;
                case ZipEncryptionType.AES256:
                    encryption = new AesEcryptionSettings(password, EncryptionMethod.AES256);
                    break;
                default:
                    encryption = new TraditionalEncryptionSettings(password);
                    break;
            }

            // The encryption settings apply only to entries created by CompressFiles. The load
            // options supply the decryption password to UnCompressFile.
            _archiveEntrySettings = new ArchiveEntrySettings(null, encryption);
            _archiveLoadOptions = new ArchiveLoadOptions { DecryptionPassword = password };
        }

        public FileInfo CompressFiles(DirectoryInfo files, FileInfo targetArchive)
        {
            using (var archive = new Archive(_archiveEntrySettings))
            {
                archive.CreateEntries(files.FullName);
                archive.Save(targetArchive.FullName);
            }

            return targetArchive;
        }

        public DirectoryInfo UnCompressFile(FileInfo sourceArchiveInfo, DirectoryInfo targetDirectory)
        {
            // The load options carry the password when protection is active; otherwise the archive
            // is opened with default options.
            using (var archive = new Archive(sourceArchiveInfo.FullName, _archiveLoadOptions))
            {
                archive.ExtractToDirectory(targetDirectory.FullName);
            }

            return targetDirectory;
        }
    }
}
