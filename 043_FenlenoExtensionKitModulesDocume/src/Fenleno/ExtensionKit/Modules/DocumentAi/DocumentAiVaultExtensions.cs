// DocumentAiModule's vault look-ups: a class name by ID (Vault.TryGetObjectClassName), and its
// List<ObjectFileToAdd> as the SourceObjectFiles that ObjectForCreation takes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.VaultModifications;

namespace Fenleno.ExtensionKit.Modules.DocumentAi
{
    internal static class DocumentAiVaultExtensions
    {
        /// <summary>The name of the class with the given ID; null when the vault has no such class.</summary>
        public static string TryGetObjectClassName(this Vault vault, int classId)
        {
            try
            {
                return classId < 0 ? null : vault?.ClassOperations.GetObjectClass(classId)?.Name;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>Writes each stream to a temporary file, as the vault takes new files from paths.</summary>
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
