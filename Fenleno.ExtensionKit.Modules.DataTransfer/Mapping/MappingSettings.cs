using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Mapping
{
    /// <summary>
    /// Flattens the object and value list mapping rules from the import configuration into one
    /// ordered list. Object rules come first, so they take precedence in lookups.
    /// </summary>
    public class MappingSettings
    {
        public MappingSettings(Config.Import config, MFilesAPI.Vault vault)
        {
            Settings = new List<MappingSetting>();
            // A missing config or rule collection just contributes no settings, and the list stays
            // empty rather than null.
            var objTypeRules = config?.ObjectMappingRules?.ToList();
            if (objTypeRules != null)
                foreach (var rule in objTypeRules)
                    Settings.Add(new MappingSetting(rule, vault));

            var valueListRules = config?.ValueListMappingRules?.ToList();
            if (valueListRules != null)
                foreach (var rule in valueListRules)
                    Settings.Add(new MappingSetting(rule, vault));
        }

        /// <summary>
        /// The list of mappings.
        /// </summary>
        public List<MappingSetting> Settings { get; set; }

        /// <summary>
        /// Finds the <see cref="MappingSetting"/> that matches the object identifier of the given <see cref="DTObject"/>.
        /// Checks both the object type and class identifier properties.
        /// </summary>
        public MappingSetting GetMappingForObject(DTObject @object)
        {
            if (@object == null) return null;
            // Prefers a setting whose type and class both match. Otherwise it falls back to the
            // first setting matching the type alone, which includes type-only rules. Within each
            // pass, list order decides between duplicates.
            if (Settings == null || !Settings.Any()) return null;
            // Find the mapping setting that matches both the type and the class of the given object.
            return Settings.FirstOrDefault(m => (m?.ObjectType?.Source != null && m.ObjectClass?.Source != null) && (m.ObjectType.Source.Matches(@object.Type) && m.ObjectClass.Source.Matches(@object.Class)))
                   // If we did not find a match in the above query, return the first mapping setting that matches the object type.
                   ?? Settings.FirstOrDefault(m => m?.ObjectType?.Source?.Matches(@object.Type) == true);
        }
    }
}
