/*
 * Pairs a file that already exists on an object with the stream holding its new content.
 */
using System.IO;

namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    public partial class ObjectFileForUpdate

    {
        public MFilesAPI.ObjectFile CurrentFile {get; set;}
        public Stream UpdatedFile {get; set;}

        public ObjectFileForUpdate(MFilesAPI.ObjectFile currentFile, Stream updatedFile)
        {
            CurrentFile = currentFile;
            UpdatedFile = updatedFile;

        }
    }
}
