/*
 * Maps DT objects and their properties to the object types, classes and property definitions set
 * up in MappingSettings, reading each target definition from the vault. MapRealObject builds a new
 * DTObject with the mapped type and class and copies the file list. It then fills properties
 * either from configured mappings only or from all source properties, with matched ones replaced.
 * MapVlItem maps value-list items, recursing through parent and owner chains and sending
 * real-object owners back through MapRealObject. When Vault, the input or its required parts are
 * null, or no mapping matches, the input is returned unchanged; configuration errors raise
 * MappingException.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using Fenleno.ExtensionKit.Common.Extensions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Exceptions;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Object;
using Fenleno.ExtensionKit.Modules.DataTransfer.Models.Dto.Properties;

namespace Fenleno.ExtensionKit.Modules.DataTransfer.Mapping
{
    public class ObjectMapper
    {
        /// <summary>
        /// Shared by all instances; the only logging here is the warning written when a single
        /// property fails to map.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private MappingSettings _mappings;
        private MFilesAPI.Vault _vault;

        /// <summary>
        /// Neither argument is checked. With a null Vault both public Map methods return their
        /// input as is, and with null Mappings the mapping lookup yields null, which also returns
        /// the input unchanged.
        /// </summary>
        public ObjectMapper(MappingSettings mappings, MFilesAPI.Vault vault)
        {
            Mappings = mappings;
            Vault = vault;
        }

        public MappingSettings Mappings { get => _mappings; set => _mappings = value; }
        public MFilesAPI.Vault Vault { get => _vault; set => _vault = value; }
        public DTObject MapVlItem(DTObject vlItem, DTProperty sourceProperty, DTObject @object)
        {
            if (Vault != null && vlItem != null && vlItem.Type != null)
            {
                // The mapping is looked up for the object that owns the property, not for vlItem
                // itself, so an unmapped owner leaves the item untouched.
                var mapping = Mappings?.GetMappingForObject(@object);
                if (mapping == null)
                {
                    return vlItem;
                }

                // If several property mappings match the same source property, only the first in
                // list order is used.
                var property = mapping.Properties?.FirstOrDefault(pm => pm.Source != null && pm.Source.Matches(sourceProperty));
                if (property == null)
                {
                    throw new MappingException("Property mapping not configured.");
                }

                // A missing Target sends -1 to GetPropertyDef; only a null result is reported here
                // as an invalid mapping.
                var propDef = Vault?.PropertyDefOperations?.GetPropertyDef(property.Target?.ID ?? -1);
                if (propDef == null)
                {
                    throw new MappingException("Invalid property mapping.");
                }

                return MapVlItem(vlItem, propDef);
            }

            return vlItem;
        }

        private DTObject MapVlItem(DTObject vlItem, MFilesAPI.PropertyDef propDef)
        {
            // The property definition's ValueList is used as the object type ID. A null propDef
            // sends -1, and a null result raises an exception.
            MFilesAPI.ObjTypeAdmin vlItemType = Vault?.ObjectTypeOperations?.GetObjectTypeAdmin(propDef != null ? propDef.ValueList : -1);
            if (vlItemType == null)
            {
                throw new MappingException("Invalid target object type in configured property mapping.");
            }

            return MapVlItem(vlItem, vlItemType);
        }

        /// <summary>
        /// Builds a copy that keeps the source ID, ExternalID and Title but carries the given
        /// target type and the vault's GetGUID value. The source item itself is never modified.
        /// </summary>
        private DTObject MapVlItem(DTObject vlItem, MFilesAPI.ObjTypeAdmin typeDef)
        {
            if (vlItem == null)
            {
                throw new ArgumentNullException(nameof(vlItem));
            }

            DTObjectType type = new DTObjectType(typeDef);
            DTObject clone = new DTObject(Vault?.GetGUID(), vlItem.ID, vlItem.ExternalID, vlItem.Title, type);

            if (vlItem.Parent != null)
            {
                // The parent is mapped with the same typeDef as the child, and the recursion
                // follows the parent chain until it reaches an item without a parent.
                clone.Parent = MapVlItem(vlItem.Parent, typeDef);
            }

            if (vlItem.Owner != null)
            {
                if (vlItem.Owner.RealObject)
                {
                    // A real owner goes through MapRealObject, which may hand it back unchanged if
                    // it has no mapping or lacks a type or class.
                    clone.Owner = MapRealObject(vlItem.Owner);
                }
                else
                {
                    // A value-list owner has no property context, so its target type comes from
                    // the ObjectType mapping configured for the owner itself.
                    var mapping = Mappings?.GetMappingForObject(vlItem.Owner)?.ObjectType;
                    if (mapping == null)
                    {
                        throw new MappingException("Invalid mapping.");
                    }
                    else if (mapping.Target == null)
                    {
                        throw new MappingException("Invalid mapping target.");
                    }

                    MFilesAPI.ObjTypeAdmin ownerType = Vault?.ObjectTypeOperations?.GetObjectTypeAdmin(mapping.Target.ID);
                    clone.Owner = MapVlItem(vlItem.Owner, ownerType);
                }
            }

            return clone;
        }

        /// <summary>
        /// Needs a Vault and an object with both Type and Class. Otherwise, or when no mapping
        /// exists for the object, the same instance is returned and no copy is made.
        /// </summary>
        public DTObject MapRealObject(DTObject @object)
        {
            if (Vault != null && @object != null && @object.Type != null && @object.Class != null)
            {
                var settings = Mappings?.GetMappingForObject(@object);
                if (settings == null)
                {
                    return @object;
                }

                // A mapping that exists but lacks a type or class target throws here instead of
                // returning the input. The type is resolved first, so its error is the one
                // reported when both are missing.
                var objType = MapObjectType(settings);
                var objClass = MapObjectClass(settings);

                DTObject clone = new DTObject(Vault?.GetGUID(), @object.ID, @object.ExternalID, @object.Title, objType, @class: objClass);
                // The clone gets its own list, so adding or removing files on it does not affect
                // the source list; the entries themselves are added as they are.
                clone.Files = new List<DTObjectFile>();
                foreach (var file in @object.Files ?? new List<DTObjectFile>())
                {
                    clone.Files.Add(file);
                }

                // Properties start empty and are filled only by the branch chosen from
                // MappingBehavior. Any value other than the two handled ones throws.
                clone.Properties = new Dictionary<string, DTProperty>();
                if (settings.MappingBehavior == MappingBehavior.KeepOnlyMappedProperties)
                {
                    MapConfiguredProperties(@object, settings, clone);
                }
                else if (settings.MappingBehavior == MappingBehavior.KeepAllProperties)
                {
                    MapAllProperties(@object, settings, clone);
                }
                else
                {
                    throw new MappingException(string.Format("Unrecognized mapping behavior: {0}.", settings.MappingBehavior));
                }
                return clone;
            }
            return @object;
        }

        private DTObjectClass MapObjectClass(MappingSetting settings)
        {
            if (settings == null)
            {
                throw new MappingException("Mapping not configured.");
            }
            if (settings.ObjectClass?.Target == null)
            {
                throw new MappingException("Target object class not configured.");
            }
            var classAdmin = Vault?.ClassOperations?.GetObjectClassAdmin(settings.ObjectClass.Target.ID);
            if (classAdmin == null)
            {
                throw new MappingException("Invalid target object class configured.");
            }

            // The name property definition is fetched without a null check. A Workflow of zero or
            // below is treated as no workflow and passes null to DTObjectClass.
            var propDef = Vault?.PropertyDefOperations?.GetPropertyDefAdmin(classAdmin.NamePropertyDef);
            var wfAdmin = classAdmin.Workflow <= 0 ? null : Vault?.WorkflowOperations?.GetWorkflowAdmin(classAdmin.Workflow);
            return new DTObjectClass(classAdmin, propDef, wfAdmin);
        }

        private DTObjectType MapObjectType(MappingSetting settings)
        {
            if (settings == null)
            {
                throw new MappingException("Mapping not configured.");
            }
            if (settings.ObjectType?.Target == null)
            {
                throw new MappingException("Target object type not configured.");
            }
            var typeDef = Vault?.ObjectTypeOperations?.GetObjectTypeAdmin(settings.ObjectType.Target.ID);
            if (typeDef == null)
            {
                throw new MappingException("Invalid target object type configured.");
            }

            return new DTObjectType(typeDef);
        }

        /// <summary>
        /// Source properties with blank keys are dropped. Each other property is stored under
        /// mappedProp.ToString() when a matching mapping succeeds; otherwise it is copied under its
        /// original key. If a mapped key equals another property's key, whichever is written later
        /// overwrites the earlier one.
        /// </summary>
        private void MapAllProperties(DTObject @object, MappingSetting settings, DTObject clone)
        {
            if (@object == null || @object.Properties == null || clone == null)
            {
                return;
            }

            foreach (var prop in @object.Properties)
            {
                if (!string.IsNullOrWhiteSpace(prop.Key))
                {
                    var propertyMapping = settings?.Properties?.FirstOrDefault(pm => pm.Source != null && pm.Source.Matches(prop.Value));
                    clone.Properties = clone.Properties ?? new Dictionary<string, DTProperty>();
                    if (propertyMapping != null)
                    {
                        if (MapObjectProperty(Vault, @object, propertyMapping, out var mappedProp))
                        {
                            if (mappedProp != null)
                            {
                                clone.Properties[mappedProp.ToString()] = mappedProp;
                                continue;
                            }
                        }
                    }

                    clone.Properties[prop.Key] = prop.Value;
                }
            }
        }

        /// <summary>
        /// Driven by the configured mapping list rather than the source properties, so unmapped
        /// source properties are dropped. Mappings whose source property is absent are skipped, and
        /// two mappings writing the same key leave only the later result.
        /// </summary>
        private void MapConfiguredProperties(DTObject @object, MappingSetting settings, DTObject clone)
        {
            if (@object == null || settings == null || clone == null)
            {
                return;
            }

            var propertyMappings = settings.Properties ?? new List<VaultStructureElementMapping>();
            foreach (var propertyMapping in propertyMappings)
            {
                if (MapObjectProperty(Vault, @object, propertyMapping, out var mappedProp))
                {
                    if (mappedProp != null)
                    {
                        clone.Properties = clone.Properties ?? new Dictionary<string, DTProperty>();
                        clone.Properties[mappedProp.ToString()] = mappedProp;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only with a mapped property in targetProperty. A missing Target, a source
        /// property not found on the object, or any exception yields false with a null output.
        /// Because exceptions are caught here, an unsupported data type skips or keeps that
        /// property instead of failing the whole object.
        /// </summary>
        private bool MapObjectProperty(MFilesAPI.Vault vault, DTObject @object, VaultStructureElementMapping mapping, out DTProperty targetProperty)
        {
            if (mapping?.Target == null)
            {
                targetProperty = null;
                return false;
            }

            try
            {
                var property = mapping.GetProperty(@object);
                if (property == null)
                {
                    targetProperty = null;
                    return false;
                }

                if (mapping.Target != null)
                {
                    // If the property definition cannot be loaded, propDef is null and MapProperty
                    // throws. That exception is caught below and logged.
                    var propDef = vault?.PropertyDefOperations?.GetPropertyDefAdmin(mapping.Target.ID);
                    targetProperty = MapProperty(property, propDef, @object);
                    return true;
                }
                else
                {
                    targetProperty = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                targetProperty = null;
                // The warning names both the source and target of the failed mapping so the faulty
                // configuration entry can be found.
                Logger.Warn(ex, "Error mapping property {SourceProp} to property {TargetProp}.", mapping.Source, mapping.Target);
                return false;
            }
        }

        /// <summary>
        /// Picks the DT property class from the target definition's data type. Scalar types receive
        /// the source value and source data type, while both lookup types receive the whole source
        /// property, this mapper and the owning object so they can call back into the mapper.
        /// </summary>
        private DTProperty MapProperty(DTProperty sourceProperty, MFilesAPI.PropertyDefAdmin targetProperty, DTObject @object)
        {
            if (sourceProperty == null)
            {
                return null;
            }
            var dataType = targetProperty?.PropertyDef?.DataType;
            // A null definition or PropertyDef leaves dataType empty, so the message shows no type
            // name.
            if (!dataType.HasValue)
            {
                throw new MappingException(string.Format("Mapping to data type {0} is not supported.", dataType));
            }

            switch (dataType.Value)
            {
                case MFilesAPI.MFDataType.MFDatatypeText: return new DTTextProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeMultiLineText: return new DTMultilineTextProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeBoolean: return new DTBooleanProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeInteger: return new DTIntegerProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeFloating: return new DTDoubleProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeDate: return new DTDateProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeTime: return new DTTimeProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeTimestamp: return new DTTimestampProperty(targetProperty, sourceProperty.Value, sourceProperty.DataType);
                case MFilesAPI.MFDataType.MFDatatypeLookup: return new DTLookupProperty(targetProperty, sourceProperty, sourceProperty.DataType, this, @object);
                case MFilesAPI.MFDataType.MFDatatypeMultiSelectLookup: return new DTLookupsProperty(targetProperty, sourceProperty, sourceProperty.DataType, this, @object);
                // Data types not listed above, such as file or ACL types, are rejected with the
                // same message.
                default: throw new MappingException(string.Format("Mapping to data type {0} is not supported.", targetProperty?.PropertyDef?.DataType));
            }
        }
    }
}
