/*
 * Builds the property values for objects created from a source object, and maintains lookup
 * references between such objects and the source. GetPropertiesForNewObject applies the configured
 * class, the property setters, a fallback title and an optional lookup back to the source.
 * UpdateReferencePropertyOnObject writes a lookup into an existing object's latest version. Both
 * use UpdateReferenceProperty, which checks the referenced objects' type and combines their IDs
 * with the property's current lookups according to the configured multi-select behaviour.
 */
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;
using MFiles.VAF;
using MFilesAPI;
using MFiles.VAF.Common;
using System;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Logging;
using Fenleno.ExtensionKit.Common.Exceptions;
using Fenleno.ExtensionKit.Common.Config.Common.Target;
using Fenleno.ExtensionKit.Common.Config.Common;

namespace Fenleno.ExtensionKit.Modules.DocumentProcessing.Config
{
    public class SaveAsObjectOptionConfig
    {
        /// <summary>
        /// When this is null, GetTypeForNewObject uses the source's object type.
        /// </summary>
        [DataMember(Order = 0, Name = "Type")]
        [MFObjType(AllowEmpty = true)]
        [JsonConfEditor(Label = "Object type", IsRequired = false, HelpText = "Object type. Defaults to Source type if not specified.")]
        public MFIdentifier Type { get; set; }


        /// <summary>
        /// When this is null, GetPropertiesForNewObject uses the source's class.
        /// </summary>
        [DataMember(Order = 1, Name = "Class")]
        [MFClass(AllowEmpty = true)]
        [JsonConfEditor(Label = "Class", IsRequired = false, HelpText = "Object class. Defaults to Source class if not specified.")]
        public MFIdentifier Class { get; set; }


        [DataMember(Order = 10, Name = "Properties")]
        [JsonConfEditor(ChildName = "Property setter", Label = "Properties", HelpText = "Properties that will be set on object. Can be either static or dynamic, referencing properties from source.Title or Name will be set from File name, if not specified as property.")]
        public List<PropertySetterFromSource> Properties { get; set; } = new List<PropertySetterFromSource>();


        [DataMember(Order = 11, Name = "SourceObjectRefOnNew")]
        [JsonConfEditor(Label = "Add source reference on new object", IsRequired = false, HelpText = "Add source object as property on new object.")]
        public Reference SourceObjectRefOnNew { get; set; }


        [DataMember(Order = 12, Name = "NewObjectRefOnSource")]
        [JsonConfEditor(Label = "Add new object reference on source", IsRequired = false, HelpText = "Add new object as property on source object.")]
        public Reference NewObjectRefOnSource { get; set; }



        public static PropertyValues GetPropertiesForNewObject(
            SaveAsObjectOptionConfig config,
            ObjVerEx source,
            string title)
        {
            // With no source there is nothing to copy from, so an empty set is returned and the
            // config is ignored.
            if (source == null)
                return new PropertyValuesClass();

            var pv = new MFPropertyValuesBuilder(source.Vault);
            var newClass = config?.Class ?? source.Class;
            // A blank or whitespace title falls back to the source title: a title of "  " on a
            // source titled "Contract A" gives "Contract A".
            var titleToSet = !string.IsNullOrWhiteSpace(title) ? title : source.Title;

            pv.SetClass(newClass);

            // Add configuration properties

            foreach (var propertySetter in (config?.Properties ?? new List<PropertySetterFromSource>()).Where(p => p != null))
            {

                // Index -1 appends the value. Each setter takes its value from the source object,
                // and null entries in the list are skipped by the Where.
                pv.Values?.Add(-1, propertySetter.CreatePropertyValue(source, null));
            }

            var namePropertyValue = pv.Values.GetProperty((int)MFBuiltInPropertyDef.MFBuiltInPropertyDefNameOrTitle);

            // The title is applied only if no setter produced a usable name. A missing value, a
            // NULL value, an uninitialized value or whitespace-only text all count as empty.
            if (namePropertyValue?.TypedValue == null ||
                namePropertyValue.TypedValue.IsNULL() ||
                namePropertyValue.TypedValue.IsUninitialized() ||
                string.IsNullOrWhiteSpace(namePropertyValue.TypedValue.Value as string))
            {
                pv.SetTitle(titleToSet, newClass);
            }

            // Without a configured reference property, the values are returned as built so far.
            if (config?.SourceObjectRefOnNew?.Property == null)
                return pv.Values;


            // A value that a setter already put on the same property is passed as oldValue, so its
            // lookups can be combined with the source.
            var newRefPropVal = pv.Values.GetProperty((int)config.SourceObjectRefOnNew.Property);
            var sourceRefOnNew = UpdateReferenceProperty(
                vault: source.Vault,
                prop: config.SourceObjectRefOnNew.Property,
                oldValue: newRefPropVal,
                newValues: new List<ObjVerEx>() { source },
                multiSelectLookupBehaviour: config.SourceObjectRefOnNew.MultiSelectLookupBehaviour);

            // Removing and then adding replaces that earlier value. After the removal, IndexOf no
            // longer finds the property and returns -1, so the combined value is appended at the
            // end.
            var index = pv.Values?.IndexOf((int)config.SourceObjectRefOnNew.Property) ?? -1;

            if (index > -1)
            {
                pv.Values?.Remove(index);
            }

            pv.Values?.Add(pv.Values.IndexOf((int)config.SourceObjectRefOnNew.Property), sourceRefOnNew);

            return pv.Values;
        }

        /// <summary>
        /// The configured type wins. Otherwise the source's type is used, so source must not be
        /// null when Type is empty.
        /// </summary>
        public static int GetTypeForNewObject(SaveAsObjectOptionConfig config, ObjVerEx source)
        {
            return (int)(config?.Type ?? source.Type);
        }

        public static void UpdateReferencePropertyOnObject(
            ObjVerEx host,
            Reference reference,
            IEnumerable<ObjVerEx> newValues)
        {
            try
            {
                // Does nothing, without error, when there is no host or no reference property.
                if (host == null || reference?.Property == null)
                    return;

                var vault = host.Vault;

                if (vault == null)
                    throw new PropertySetException("Vault reference was null.");

                // Reads the latest version so the merge uses the property as currently stored, not
                // as it was on the host version passed in.
                var latestVer = vault.ObjectOperations?.GetLatestObjVerEx(host.ObjID, true, false, false);
                var latestObjVerEx = new ObjVerEx(vault, latestVer);


                var oldReferenceValues = latestObjVerEx.GetProperty(reference.Property);
                var propertyValueToSet = UpdateReferenceProperty(
                    vault,
                    reference.Property,
                    oldReferenceValues,
                    newValues.ToList(),
                    reference.MultiSelectLookupBehaviour);

                // Checks the object out only if needed. The returned flag tells
                // EndRequireCheckedOut whether to check it back in.
                var checkIn = latestObjVerEx.StartRequireCheckedOut();
                latestObjVerEx.SaveProperty(propertyValueToSet);
                latestObjVerEx.EndRequireCheckedOut(checkIn, -1);
            }
            catch (Exception e)
            {
                // Every failure, including the null-vault case above, reaches the caller as a
                // PropertySetException that names the property and the object and carries the
                // cause.
                throw new PropertySetException(
                    reference?.Property,
                    $"Error updating property {reference?.Property} on object {host?.TryGetObjVerString()}.",
                    e);
            }
        }

        /// <summary>
        /// Turns a list of objects into a lookup property value, combined with the lookups already
        /// in oldValue.
        /// </summary>
        private static PropertyValue UpdateReferenceProperty(
            Vault vault,
            MFIdentifier prop,
            PropertyValue oldValue,
            List<ObjVerEx> newValues,
            MultiSelectLookupAndTextBehaviour multiSelectLookupBehaviour)
        {
            if (vault == null)
                throw new PropertySetException("Vault reference was null.");

            var propDef = vault.GetPropDefByIdOrAlias(prop.Alias);


            // Every new object must be of the object type that the property definition's value
            // list points to. A single mismatch rejects the whole set.
            if (newValues.Any(o => o.Type != propDef.ValueList))
            {
                throw new PropertySetException($"Invalid Reference property type");
            }

            var newLookupValues = newValues
                .Where(o => o != null)
                .Select(o => o.ID)
                .ToList();

            // Item IDs already on the property. The list is empty when oldValue is null or holds
            // no lookups.
            var existentValues = (oldValue?.TypedValue?.GetValueAsLookups()?.Cast<Lookup>()?.Where(l => l != null)?.Select(l => l.Item)?.ToList()) ?? new List<int>();

            // How the new IDs and the existing IDs are combined is left to this extension of the
            // configured behaviour.
            return multiSelectLookupBehaviour.ApplyMultiSelectLookupBehaviour(prop, vault, existentValues, newLookupValues);
        }
    }
}
