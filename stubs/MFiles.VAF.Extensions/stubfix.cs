// Stand-in for two MFiles.VAF.Extensions helpers in MFilesAPI.Extensions that the parts call:
// VaultObjectFileOperations.AddFile(objVer, vault, title, extension, stream) (007/008 report exporters, 010, 045,
// 046) adds a file with the stream's content to a checked-out object; ObjectFile.ReplaceFileContent(vault, stream
// [, blockSize]) (010, 026, 046, 054) uploads the stream as the file's new content through FileUploadStream.
using System;
using System.IO;

namespace MFilesAPI.Extensions
{
    public static partial class VaultObjectFileOperationsExtensionMethods
    {
        public static FileVer AddFile(this VaultObjectFileOperations operations, ObjVer objVer, Vault vault, string title, string extension, Stream content, int blockSize = 4096)
        {
            if (objVer == null) throw new ArgumentNullException(nameof(objVer));
            if (content == null) throw new ArgumentNullException(nameof(content));
            var path = Path.GetTempFileName();
            try
            {
                using (var target = File.Create(path))
                    content.CopyTo(target, Math.Max(blockSize, 1));
                return (vault?.ObjectFileOperations ?? operations).AddFile(objVer, title, (extension ?? "").TrimStart('.'), path);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    public static partial class ObjectFileExtensionMethods
    {
        public static void ReplaceFileContent(this ObjectFile objectFile, Vault vault, Stream content, int blockSize = 4096)
        {
            if (objectFile == null) throw new ArgumentNullException(nameof(objectFile));
            if (vault == null) throw new ArgumentNullException(nameof(vault));
            if (content == null) throw new ArgumentNullException(nameof(content));
            using (var upload = new FileUploadStream(objectFile.FileVer, null, vault))
                content.CopyTo(upload, Math.Max(blockSize, 1));
        }
    }
}
