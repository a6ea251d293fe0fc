using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenleno.ExtensionKit.Common.Helpers
{
    // Class lookup that the Document AI callers (Fenleno.ExtensionKit.DocumentAi.IML DocumentAiImlProvider, Fenleno.ExtensionKit.Modules.DocumentAi AiSuggestedProperties)
    // use to turn a suggested document type into a vault class.
    public static partial class MFilesHelpers
    {
        /// <summary>
        /// Resolves a suggested class to a class ID: first through the given document type
        /// mappings (type name to class ID, case-insensitive), then a class ID written as a number,
        /// then a class alias, then a class name (case-insensitive). -1 when nothing matches.
        /// </summary>
        public static int TryGetObjectClassId(MFilesAPI.Vault vault, string className, Dictionary<string, int> documentTypeMappings = null)
        {
            if (string.IsNullOrWhiteSpace(className))
                return -1;

            var name = className.Trim();
            if (documentTypeMappings != null)
            {
                foreach (var mapping in documentTypeMappings)
                {
                    if (string.Equals(mapping.Key?.Trim(), name, StringComparison.OrdinalIgnoreCase))
                        return mapping.Value;
                }
            }

            if (vault == null)
                return -1;

            var classes = vault.ClassOperations.GetAllObjectClasses().Cast<MFilesAPI.ObjectClass>().ToList();
            if (int.TryParse(name, out var id) && classes.Any(c => c.ID == id))
                return id;

            var byAlias = vault.ClassOperations.GetObjectClassIDByAlias(name);
            if (byAlias != -1)
                return byAlias;

            return classes.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))?.ID ?? -1;
        }
    }
}
