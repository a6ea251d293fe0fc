// ArchivingModule's look-ups: an object by class and title (SearchHelpers.TryGetObjectByClassAndTitle), and its
// List<ObjectFileToAdd> as the SourceObjectFiles that ObjectForCreation takes.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.VaultModifications;

namespace Fenleno.ExtensionKit.Modules.Archiving
{
    internal static class SearchHelpers
    {
        /// <summary>
        /// Finds the first non-deleted object of the given type and class whose name or title equals the title.
        /// </summary>
        public static bool TryGetObjectByClassAndTitle(Vault vault, int objectType, int objectClass, string title, out ObjVerEx obj)
        {
            obj = new MFSearchBuilder(vault).Deleted(false).ObjType(objectType).Class(objectClass)
                .Property((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle, MFDataType.MFDatatypeText, title)
                .FindEx().FirstOrDefault();
            return obj != null;
        }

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
