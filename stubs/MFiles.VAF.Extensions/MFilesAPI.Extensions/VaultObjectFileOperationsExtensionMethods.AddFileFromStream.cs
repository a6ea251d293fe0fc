// Stand-in for MFiles.VAF.Extensions' VaultObjectFileOperations.AddFile(objVer, vault, title, extension, stream) (Fenleno.ExtensionKit.VAF/Fenleno.ExtensionKit.Modules.Reporting, Fenleno.ExtensionKit.Module, Fenleno.ExtensionKit.Modules.Insights, Fenleno.ExtensionKit.Modules.XmlProcessing): a stream added as a file of a checked-out object.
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
}
