// Stands in for MFiles.VAF.Extensions' VaultObjectFileOperations.OpenFileForReading extension (a read stream over
// an object file's content), for its callers (ExcelMFilesReader, Excel2ExcelWriter, CopyContentFileAction,
// BinaryBody, DocumentAiModule): the file's bytes are read from the in-memory vault into a seekable stream.
using System.IO;

namespace MFilesAPI.Extensions
{
    public static partial class VaultObjectFileOperationsExtensionMethods
    {
        public static Stream OpenFileForReading(this VaultObjectFileOperations operations, ObjectFile objectFile, Vault vault,
            MFFileFormat fileFormat = MFFileFormat.MFFileFormatNative)
        {
            var path = Path.GetTempFileName();
            try
            {
                (vault?.ObjectFileOperations ?? operations).DownloadFileEx(objectFile.ID, objectFile.Version, path, fileFormat);
                return new MemoryStream(File.ReadAllBytes(path), false);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
