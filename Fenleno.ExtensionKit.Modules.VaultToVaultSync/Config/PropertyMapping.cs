/*
 * Describes one mapping from a source value to a property in a target vault, as edited in the
 * configuration editor and stored through data contract serialization. SourceType chooses whether
 * the value comes from a source vault property, a constant string or an expression. The editor's
 * ShowWhen and HideWhen rules show only the fields that match SourceType and TargetPropertyType.
 * Resolve looks the configured identifiers up in live source and target vaults and stores the
 * results in the non-serialized Resolved properties, which stay null until it assigns them.
 */
using MFiles.VAF.Configuration;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Integrations;

namespace Fenleno.ExtensionKit.Modules.VaultToVaultSync.Config
{
    /// <summary>
    /// SourceProperty, SourceConstant and SourceExpression share data member Order 1, and the
    /// editor shows only one of them at a time, chosen by SourceType.
    /// </summary>
    [DataContract]
    [JsonConfEditor(NameMember = "Source")]
    public class PropertyMapping
    {
        /// <summary>
        /// Source type.
        /// </summary>
        [DataMember(Order = 0, Name = nameof(SourceType))]
        [JsonConfEditor(Label = "Source type", IsRequired = false, DefaultValue = PropertyMappingSourceType.Property)]
        public PropertyMappingSourceType SourceType { get; set; }

        /// <summary>
        /// Source property.
        /// </summary>
        [DataMember(Order = 1, Name = nameof(SourceProperty))]
        [MFPropertyDef(AllowEmpty = true)]
        [JsonConfEditor(Label = "Source", HelpText = "Source property.", IsRequired = false, Hidden = false, HideWhen =".parent._children{.key == 'SourceType' && (.value == 'Constant' || .value == 'Expression') }")]
        public MFIdentifier SourceProperty { get; set; }

        /// <summary>
        /// Source constant
        /// </summary>
        [DataMember(Order = 1, Name = nameof(SourceConstant))]
        [JsonConfEditor(Label = "Source", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'SourceType' && (.value == 'Constant') }")]
        public string SourceConstant { get; set; }

        /// <summary>
        /// Source expression
        /// </summary>
        [DataMember(Order = 1, Name = nameof(SourceExpression))]
        [JsonConfEditor(TypeEditor = "placeholderText", Label = "Source", IsRequired = false, Hidden = true, ShowWhen = ".parent._children{.key == 'SourceType' && (.value == 'Expression') }")]
        public string SourceExpression { get; set; }

        /// <summary>
        /// Target property.
        /// </summary>
        [DataMember(Order = 2, Name = nameof(Target))]
        [JsonConfEditor( Label="Target", HelpText = "Target property.", IsRequired = true )]
        public TargetVaultStructureItem Target { get; set; }

        /// <summary>
        /// Target property type.
        /// </summary>
        [DataMember(Order = 3, Name = nameof(TargetPropertyType))]
        [JsonConfEditor(IsRequired = false, DefaultValue = MFilesPropertyType.Text, Label="Target property type", HelpText = "Target property type.")]
        public MFilesPropertyType TargetPropertyType { get; set; }

        /// <summary>
        /// How to map object lookup source.
        /// </summary>
        [DataMember(Order = 4, Name = nameof(MapObjectLookupBy))]
        [JsonConfEditor(IsRequired = false, DefaultValue = ObjectLookupResultType.ObjectID, Hidden = true, Label = "Map Object lookup by", ShowWhen = ".parent._children{.key == 'TargetPropertyType' && (.value == 'ObjectLookup') }", HelpText = "How to map result of object lookup property.")]
        public ObjectLookupResultType MapObjectLookupBy { get; set; }

        /// <summary>
        /// How to map value list lookup source.
        /// </summary>
        [DataMember(Order = 5, Name = nameof(MapValueListLookupBy))]
        [JsonConfEditor(IsRequired = false, Hidden = true, DefaultValue = ValueListLookupResultType.DisplayValue, Label = "Map Value list lookup by", ShowWhen = ".parent._children{.key == 'TargetPropertyType' && (.value == 'ValueListLookup') }", HelpText = "How to map result of value list lookup property.")]
        public ValueListLookupResultType MapValueListLookupBy { get; set; }

        /// <summary>
        /// Create new.
        /// </summary>
        [DataMember(Order = 10, Name = nameof(CreateIfNotExists))]
        [JsonConfEditor(Label = "Create if doesn't exist", Hidden = true, ShowWhen = ".parent._children{.key == 'TargetPropertyType' && (.value == 'ValueListLookup' || .value == 'ObjectLookup') }", HelpText = "If target property is lookup based, this setting controls whether specified object or value list item will be created, if they don't exist in target vault. \nFor value list lookups, make sure that 'Allow users to add new values to this list' checkbox is enabled. For real object lookups, note that only objects without any required properties can be created in this way, because only name and class properties will be set on creation.", IsRequired = false, DefaultValue = false)]
        public bool CreateIfNotExists { get; set; }

        /// <summary>
        /// New object class.
        /// </summary>
        [DataMember(Order = 11, Name = "LookupObjectClass")]
        [JsonConfEditor(Label = "Lookup object class", Hidden = true, ShowWhen = ".parent{ ._children{.key == 'TargetPropertyType' && .value == 'ObjectLookup' } && ._children{.key == 'CreateIfNotExists' && .value == true } }", HelpText = "Class of objects in this lookup.")]
        public  TargetVaultStructureItem NewObjectClass { get; set; }

        #region Resolved values
        /// <summary>
        /// Not serialized. Resolve sets it from the source vault only when SourceType is Property,
        /// so it is never assigned for constant or expression sources.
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
        /// NewObjectClass is set, and resolves it against the target vault.
        /// </summary>
        [IgnoreDataMember]
        public MFilesAPI.ObjectClass ResolvedNewObjectClass { get; set; }

        /// <summary>
        /// Resolves the configured source, target and lookup class into vault objects. The source
        /// vault is used only for the source property; everything else is looked up in the target
        /// vault.
        /// </summary>
        public void Resolve(MFilesAPI.Vault sourceVault, MFilesAPI.Vault targetVault)
        {
            try
            {
                // Constant and expression sources carry their value in string fields, so only a
                // property source needs a definition from the source vault.
                if (SourceType == PropertyMappingSourceType.Property)
                {
                    if (SourceProperty == null)
                        throw new Exceptions.PropertyMappingException("Mapping source not set.");

                    // The lookup below is by numeric ID, so an identifier without an available ID
                    // is rejected before the vault is called.
                    if (!SourceProperty.IsIDAvailable)
                        throw new Exceptions.PropertyMappingException("Invalid mapping source set.");

                    ResolvedSource = sourceVault.PropertyDefOperations.GetPropertyDef(SourceProperty.ID);
                } 

                // This is checked after the source, so when both are missing the source error is
                // the one raised.
                if (Target == null)
                    throw new Exceptions.PropertyMappingException("Mapping target not set.");

                ResolvedTarget = Target.ResolveProperty(targetVault);

                // The class is only needed when lookup items may be created; a class that is set
                // while CreateIfNotExists is false is ignored.
                if (CreateIfNotExists && NewObjectClass != null)
                {
                    ResolvedNewObjectClass = NewObjectClass.ResolveObjClass(targetVault);
                }
                
            }
            catch (Exception ex)
            {
                // Every failure in the block, including the PropertyMappingExceptions thrown
                // above, becomes the inner exception of this one. Its message names the configured
                // source and target, so the failing mapping can be identified.
                throw new Exceptions.PropertyMappingException($"Invalid mapping: {SourceProperty}:{Target}.", ex);
            }
        }

        #endregion
    }
}
