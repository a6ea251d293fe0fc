/*
 * Builds the setting that ties a source object type, class and set of properties to their targets
 * in the local vault, together with the mapping behaviour to apply. It is either filled directly
 * or built from an object-type or value-list mapping rule, with the target identifiers resolved
 * against the given vault. The value-list form fills only ObjectType.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Modules.DataTransfer.Config.Mapping;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Mapping
{
    public class MappingSetting
    {   

        public MappingSetting(VaultStructureElementMapping objectType, VaultStructureElementMapping objectClass, IEnumerable<VaultStructureElementMapping> properties, MappingBehavior mappingBehavior)
        {
            ObjectType = objectType;
            Properties = properties;
            MappingBehavior = mappingBehavior;
            ObjectClass = objectClass;
        }

        /// <summary>
        /// A null rule or a rule with no target object type returns at once, so every property
        /// keeps its default of null.
        /// </summary>
        public MappingSetting(ObjTypeMappingRule config, Vault vault)
        {
            if (config?.TargetObjType == null)
                return;
            // The target is resolved against the vault as an object type before it is wrapped, so
            // ObjectType holds the resolved identifier.
            config?.TargetObjType?.Resolve(vault, typeof(ObjType));
            ObjectType = new VaultStructureElementMapping(config.SourceObjectType, config.TargetObjType);
            // A null class target skips resolution, but ObjectClass is still created, holding that
            // null target.
            config?.TargetObjClass?.Resolve(vault, typeof(ObjectClass));
            ObjectClass = new VaultStructureElementMapping(config.SourceObjClass, config.TargetObjClass);
            // This is a deferred LINQ query: each enumeration builds new mapping objects, and it
            // is null when the rule has no property list.
            Properties = config?.Properties?.Select(p => new VaultStructureElementMapping(p));
            MappingBehavior = config.MappingBehavior;
        }

        /// <summary>
        /// A value list is resolved as an object type, and only ObjectType is set; ObjectClass,
        /// Properties and MappingBehavior stay at their defaults.
        /// </summary>
        public MappingSetting(ValueListMappingRule config, Vault vault)
        {
            if (config?.TargetValueList == null)
                return;
            config?.TargetValueList?.Resolve(vault, typeof(ObjType));
            ObjectType = new VaultStructureElementMapping(config.SourceValueList, config.TargetValueList);

        }

        public VaultStructureElementMapping ObjectType { get; set; }

        public VaultStructureElementMapping ObjectClass { get; set; }

        public IEnumerable<VaultStructureElementMapping> Properties { get; set; }

        public MappingBehavior MappingBehavior { get; set; }
    }
}
