// ArchivingModule's look-up of an object by class and title (SearchHelpers.TryGetObjectByClassAndTitle).
using System.Linq;
using MFiles.VAF.Common;
using MFilesAPI;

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
    }
}
