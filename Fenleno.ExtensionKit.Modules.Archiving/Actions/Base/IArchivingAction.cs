/*
 * Shared contract for one archive format: pack a directory into an archive file, or unpack an
 * archive file into a directory.
 */
using System.IO;

namespace Fenleno.ExtensionKit.Modules.Archiving.Actions.Base
{
    public interface IArchivingAction
    {
        string Extension { get; }

        FileInfo CompressFiles(DirectoryInfo files, FileInfo targetArchive);

        DirectoryInfo UnCompressFile(FileInfo sourceArchiveInfo, DirectoryInfo targetDirectory);
    }
}
