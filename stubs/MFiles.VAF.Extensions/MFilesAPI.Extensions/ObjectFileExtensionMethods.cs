// Stand-in for MFiles.VAF.Extensions' ObjectFile.ReplaceFileContent(vault, stream[, blockSize]) (Fenleno.ExtensionKit.Module, Fenleno.ExtensionKit.Common, Fenleno.ExtensionKit.Modules.XmlProcessing, Fenleno.ExtensionKit.Modules.ExcelWriter): the stream uploaded as the file's new content.
using System;
using System.IO;

namespace MFilesAPI.Extensions
{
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
