/*
 * Defines the shared settings of a vault-to-vault action and turns its configured identifiers into
 * vault structure objects. Resolve looks up the object type and class in the target vault and
 * resolves each property mapping. ResolveReadActionConfiguration instead looks them up in the
 * source vault and resolves the read mappings. Both write the same ResolvedObjType and
 * ResolvedObjClass, so whichever runs last sets their values, and one of them must run before
 * those properties are read.
 */
namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config.Actions
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Fenleno.VAF.Helpers.Extensions;

    using MFilesAPI;
    using Common.Config.Common;
    using Fenleno.ExtensionKit.Common.Config.Common.Conditions;
    using Fenleno.ExtensionKit.Common.Config.Common.Configuration;

    /// <summary>
    /// Vault to vault action configuration.
    /// </summary>
    public abstract class VaultToVaultActionConfiguration
    {
        /// <summary>
        /// These backing fields stay null until one of the resolve methods runs.
        /// </summary>
        private ObjType _resolvedObjType;
        private ObjectClass _resolvedObjClass;

        public abstract TargetVaultStructureItem ObjType { get; set; }
        public abstract TargetVaultStructureItem ObjClass { get; set; }
        public abstract IEnumerable<TargetVaultPropertyCondition> PropertyConditions { get; set; }
        public abstract IEnumerable<TargetVaultStatusFieldCondition> StatusFieldConditions { get; set; }
        public abstract IEnumerable<PropertyMapping> PropertyMappings { get; set; }

        //read action
        public abstract IEnumerable<ReadPropertyMapping> ReadPropertyMappings { get; set; }
        public abstract bool IncludeFiles { get; set; }

        /// <summary>
        /// This value is excluded from serialization because the resolve methods fill it at runtime
        /// instead of reading it from configuration.
        /// </summary>
        [IgnoreDataMember]
        public ObjType ResolvedObjType { get => _resolvedObjType; protected set => _resolvedObjType = value; }

        [IgnoreDataMember]
        public ObjectClass ResolvedObjClass { get => _resolvedObjClass; protected set => _resolvedObjClass = value; }

        /// <summary>
        /// Resolve entity and optional value list and item identifiers to ids.
        /// Property mappings of type <see cref="PropertyMapping"/> are resolved as well.
        /// </summary>
        /// <param name="sourceVault">Source vault used to resolve the mapping identifiers.</param>
        /// <param name="targetVault">Target vault used to resolve the identifiers.</param>
        public virtual void Resolve(Vault sourceVault, Vault targetVault)
        {
            // A null ObjType or ObjClass sets the matching resolved value to null, which replaces
            // any earlier result.
            ResolvedObjType = ObjType?.ResolveObjType(targetVault);
            ResolvedObjClass = ObjClass?.ResolveObjClass(targetVault);

            // A null mapping collection is treated as empty and null entries are skipped; each
            // remaining mapping receives both vaults.
            foreach (var mapping in PropertyMappings ?? new List<PropertyMapping>())
            {
                if(mapping == null)
                {
                    continue;
                }

                mapping.Resolve(sourceVault, targetVault);
            }
        }

        public virtual void ResolveReadActionConfiguration(Vault sourceVault, Vault targetVault)
        {
            // Read actions look up type and class in the source vault, whereas Resolve uses the
            // target vault.
            ResolvedObjType = ObjType?.ResolveObjType(sourceVault);
            ResolvedObjClass = ObjClass?.ResolveObjClass(sourceVault);

            // Only the read mappings are resolved here; the ordinary property mappings are left as
            // they were.
            foreach (var mapping in ReadPropertyMappings ?? new List<ReadPropertyMapping>())
            {
                if (mapping == null)
                {
                    continue;
                }

                mapping.Resolve(sourceVault, targetVault);
            }
        }
    }
}
