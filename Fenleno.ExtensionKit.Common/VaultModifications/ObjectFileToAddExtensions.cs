using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;

namespace Fenleno.ExtensionKit.Common.VaultModifications
{
    /// <summary>
    /// Files to attach as the SourceObjectFiles that ObjectForCreation takes (ArchivingModule, DocumentAiModule).
    /// </summary>
    public static class ObjectFileToAddExtensions
    {
        /// <summary>
        /// Writes each stream to a temporary file, as the vault takes new files from paths.
        /// </summary>
        public static SourceObjectFiles ToSourceObjectFiles(this IEnumerable<ObjectFileToAdd> files)
        {
            var result = new SourceObjectFiles();
            foreach (var file in files ?? Enumerable.Empty<ObjectFileToAdd>())
            {
                var path = Path.GetTempFileName();
                if (file.File.CanSeek) file.File.Position = 0;
                using (var target = File.Create(path)) file.File.CopyTo(target);
                result.Add(-1, new SourceObjectFile { SourceFilePath = path, Title = file.Title, Extension = (file.Extension ?? "").TrimStart('.') });
            }
            return result;
        }
    }
}
