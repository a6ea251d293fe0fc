/*
 * Describes one mapping used when reading from another vault: a property of the source vault is
 * mapped into a target property, with lookup options keyed on SourcePropertyType instead of a
 * target type. SourceType is fixed to Property and not serialized, so there are no constant or
 * expression sources. Resolve fills the non-serialized Resolved properties. Unlike
 * PropertyMapping, it resolves the lookup class for created items in the source vault.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config
{
    /// <summary>
    /// MapObjectLookupBy and MapValueListLookupBy share data member Order 3, and the editor shows
    /// at most one of them, depending on SourcePropertyType.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Source")]
    public class ReadPropertyMapping
    {
        /// <summary>
        /// Source type.
        /// </summary>
        [IgnoreDataMember]
        public PropertyMappingSourceType SourceType => PropertyMappingSourceType.Property;

        /// <summary>
        /// Source property.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(SourceProperty))]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(Label = "Source", HelpText = "Source property.", IsRequired = false)]
        public MFIdentifier SourceProperty { get; set; }

        /// <summary>
        /// Source property type.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(SourcePropertyType))]
        [JsonConfEditor(IsRequired = false, DefaultValue = MFilesPropertyType.Text, Label="Source property type", HelpText = "Source property type.")]
        public MFilesPropertyType SourcePropertyType { get; set; }

        /// <summary>
        /// How to map object lookup source.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(MapObjectLookupBy))]
        [JsonConfEditor(IsRequired = false, DefaultValue =  ObjectLookupResultType.ObjectID, Hidden = true, Label = "Map Object lookup by", ShowWhen = ".parent._children{.key == 'SourcePropertyType' && (.value == 'ObjectLookup') }", HelpText = "How to map result of object lookup property.")]
        public ObjectLookupResultType MapObjectLookupBy { get; set; }

        /// <summary>
        /// How to map value list lookup source.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(MapValueListLookupBy))]
        [JsonConfEditor(IsRequired = false, Hidden = true, DefaultValue = ValueListLookupResultType.DisplayValue, Label = "Map Value list lookup by", ShowWhen = ".parent._children{.key == 'SourcePropertyType' && (.value == 'ValueListLookup') }", HelpText = "How to map result of value list lookup property.")]
        public ValueListLookupResultType MapValueListLookupBy { get; set; }

        /// <summary>
        /// Create new.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(CreateIfNotExists))]
        [JsonConfEditor(Label = "Create if doesn't exist", Hidden = true, ShowWhen = ".parent._children{.key == 'SourcePropertyType' && (.value == 'ValueListLookup' || .value == 'ObjectLookup') }", HelpText = "If source property is lookup based, this setting controls whether specified object or value list item will be created, if they don't exist in source vault. \nFor value list lookups, make sure that 'Allow users to add new values to this list' checkbox is enabled. For real object lookups, note that only objects without any required properties can be created in this way, because only name and class properties will be set on creation.", IsRequired = false, DefaultValue = false)]
        public bool CreateIfNotExists { get; set; }

        /// <summary>
        /// New object class.
        /// </summary>
        [DataMember(Order = 5, Name = "LookupObjectClass")]
        [JsonConfEditor(Label = "Lookup object class", Hidden = true, ShowWhen = ".parent{ ._children{.key == 'SourcePropertyType' && .value == 'ObjectLookup' } && ._children{.key == 'CreateIfNotExists' && .value == true } }", HelpText = "Class of objects in this lookup.")]
        public  TargetVaultStructureItem NewObjectClass { get; set; }

        /// <summary>
        /// Target property.
        /// </summary>
        [DataMember(Order = 6, Name = nameof(Target))]
        [JsonConfEditor(Label = "Target", HelpText = "Target property.", IsRequired = true)]
        public TargetVaultStructureItem Target { get; set; }

        #region Resolved values
        /// <summary>
        /// Not serialized. Resolve sets it from SourceProperty's ID in the source vault.
        /// </summary>
        [IgnoreDataMember]
        public MFilesAPI.PropertyDef ResolvedSource { get; set; }
        /// <summary>
        /// Not serialized. Resolve sets it through Target.ResolveProperty against the target vault.
        /// </summary>
        [IgnoreDataMember]
        public MFilesAPI.PropertyDef ResolvedTarget { get; set; }
        /// <summary>
        /// Not serialized. Resolve assigns it only when CreateIfNotExists is true and
        /// NewObjectClass is set, and resolves it against the source vault, in line with the help
        /// text about creating items in the source vault.
        /// </summary>
        [IgnoreDataMember]
        public MFilesAPI.ObjectClass ResolvedNewObjectClass { get; set; }

        /// <summary>
        /// Resolves the source, target and lookup class. Because SourceType is always Property, a
        /// source property is required in every case.
        /// </summary>
        public void Resolve(MFilesAPI.Vault sourceVault, MFilesAPI.Vault targetVault)
        {
            try
            {
                if (SourceProperty == null)
                    throw new Exceptions.PropertyMappingException("Mapping source not set.");

                // The definition is fetched by numeric ID, so an identifier without an available
                // ID is rejected first.
                if (!SourceProperty.IsIDAvailable)
                    throw new Exceptions.PropertyMappingException("Invalid mapping source set.");

                ResolvedSource = sourceVault.PropertyDefOperations.GetPropertyDef(SourceProperty.ID);

                // This is checked after the source, so when both are missing the source error is
                // the one raised.
                if (Target == null)
                    throw new Exceptions.PropertyMappingException("Mapping target not set.");

                ResolvedTarget = Target.ResolveProperty(targetVault);

                // A NewObjectClass that is set is ignored unless CreateIfNotExists is true.
                if (CreateIfNotExists && NewObjectClass != null)
                {
                    // This uses sourceVault, where PropertyMapping.Resolve uses targetVault for
                    // the same step.
                    ResolvedNewObjectClass = NewObjectClass.ResolveObjClass(sourceVault);
                }

            }
            catch (Exception ex)
            {
                // Wraps every failure, including the PropertyMappingExceptions above, as the inner
                // exception, with the configured source and target in the message.
                throw new Exceptions.PropertyMappingException($"Invalid mapping: {SourceProperty}:{Target}.", ex);
            }
        }

        #endregion
    }
}
