/*
 * Packs a directory into a tar file or unpacks one with Aspose.Zip. Tar takes no password, which
 * is why the factory builds this action without arguments.
 */
using Aspose.Zip.Tar;
using System.IO;
using Fenleno.ExtensionKit.Modules.Archiving.Actions.Base;

namespace Fenleno.ExtensionKit.Modules.Archiving.Actions
{
    public class TarArchivingAction : IArchivingAction
    {
        public string Extension => "tar";

        public FileInfo CompressFiles(DirectoryInfo files, FileInfo targetArchive)
        {
            using (var tarArchive = new TarArchive())
            {
                // Entries are added by path string, whereas the 7z action passes the DirectoryInfo
                // itself.
                tarArchive.CreateEntries(files.FullName);
                tarArchive.Save(targetArchive.FullName); ;
            }

            return targetArchive;
        }

        public DirectoryInfo UnCompressFile(FileInfo sourceArchiveInfo, DirectoryInfo targetDirectory)
        {
            using (var tarArchive = new TarArchive(sourceArchiveInfo.FullName))
            {
                tarArchive.ExtractToDirectory(targetDirectory.FullName);
            }

            return targetDirectory;
        }
    }
}
