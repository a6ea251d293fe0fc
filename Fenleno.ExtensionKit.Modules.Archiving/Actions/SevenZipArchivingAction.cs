/*
 * Creates and extracts 7z archives with Aspose.Zip. The constructor fixes two things: whether
 * created entries are AES-encrypted, and which password extraction uses. As a result, one instance
 * applies the same password setting in both directions.
 */
using Aspose.Zip.SevenZip;
using Aspose.Zip.Saving;
using System.IO;
using Fenleno.ExtensionKit.Modules.Archiving.Actions.Base;

namespace Fenleno.ExtensionKit.Modules.Archiving.Actions
{
    public class SevenZipArchivingAction : IArchivingAction
    {
        private readonly SevenZipEntrySettings _archiveEntrySettings;
        private readonly string _password;

        public string Extension => "7z";

        public SevenZipArchivingAction(bool passwordProtect, string password = null)
        {
            // A null or whitespace password turns encryption off and leaves _password null, so
            // extraction is then attempted without a password.
            if (!passwordProtect || string.IsNullOrWhiteSpace(password))
            {
                _archiveEntrySettings = new SevenZipEntrySettings(null, null);
                return;
            }

            _archiveEntrySettings = new SevenZipEntrySettings(null, new SevenZipAESEncryptionSettings(password));
            _password = password;
        }

        public FileInfo CompressFiles(DirectoryInfo files, FileInfo targetArchive)
        {
            using (var sevenZipArchive = new SevenZipArchive(_archiveEntrySettings))
            {
                // The DirectoryInfo overload is used, and each entry is encrypted according to
                // _archiveEntrySettings.
                sevenZipArchive.CreateEntries(files);
                sevenZipArchive.Save(targetArchive.FullName);
            }

            return targetArchive;
        }

        public DirectoryInfo UnCompressFile(FileInfo sourceArchiveInfo, DirectoryInfo targetDirectory)
        {
            using (var sevenZipArchive = new SevenZipArchive(sourceArchiveInfo.FullName))
            {
                // Unlike the Zip and Rar actions, the password is supplied here at extraction time
                // rather than through load options.
                sevenZipArchive.ExtractToDirectory(targetDirectory.FullName, _password);
            }

            return targetDirectory;
        }
    }
}
