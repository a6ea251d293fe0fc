// Stand-in for MFiles.VAF.Common.MFFileHelper.ObjectFilesToSourceFiles (its
// callers in Fenleno.ExtensionKit.VAF/Fenleno.ExtensionKit.Modules.ObjectCreator/Fenleno.ExtensionKit.Modules.ExtendedObjectTemplates): downloads an object's files from the vault to a new temporary folder and lists them as
// SourceObjectFiles, ready for CreateNewObject / file replacement.
using System.IO;
using MFilesAPI;

namespace MFiles.VAF.Common
{
    public static class MFFileHelper
    {
        public static SourceObjectFiles ObjectFilesToSourceFiles(this Vault vault, ObjVerEx obj)
            => ObjectFilesToSourceFiles(vault, obj?.Files);

        public static SourceObjectFiles ObjectFilesToSourceFiles(this Vault vault, ObjectFiles files)
        {
            var result = new SourceObjectFiles();
            if (vault == null || files == null)
                return result;
            var folder = Path.Combine(Path.GetTempPath(), "mffiles-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var i = 0;
            foreach (ObjectFile f in files)
            {
                var ext = (f.Extension ?? "").TrimStart('.');
                var path = Path.Combine(folder, (i++) + (ext.Length > 0 ? "." + ext : ""));
                vault.ObjectFileOperations.DownloadFile(f.ID, f.Version, path);
                result.AddFile(f.Title, ext, path);
            }
            return result;
        }
    }
}
