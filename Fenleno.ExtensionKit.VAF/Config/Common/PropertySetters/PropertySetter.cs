/*
 * Configures how a single property value is produced and builds that value from a reference
 * object. CreatePropertyValue first checks the object and the property identifier. It then builds
 * the value from the configured Value through an ObjVerEx extension, or hands the work to the
 * Function setter, depending on Type. For properties based on a value list, it merges the new
 * lookups with the target's current lookups using MultiSelectLookupBehaviour. The editor
 * expressions show Function only when Type is Function, and show Value and the lookup behaviour
 * otherwise.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters;
using Fenleno.VAF.Helpers.Extensions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;

namespace Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters
{
    [DataContract]
    public class PropertySetter : Fenleno.VAF.Helpers.Config.PropertySetter
    {
        /// <summary>
        /// Property to set.
        /// </summary>
        [DataMember(Order = 0, Name = "Property")]
        [MFPropertyDef]
        public sealed override MFIdentifier Property { get => _Property; set => _Property = value; }
        private MFIdentifier _Property;

        /// <summary>
        /// Type of the value. 
        /// </summary>
        [DataMember(Order = 2, Name = "ValueType")]
        [JsonConfEditor(DefaultValue = PropertySetterValueType.Value, Label = "Value type")]
        public virtual PropertySetterValueType? Type { get => _Type; set => _Type = value; }
        /// <summary>
        /// Defaults to Value, so a setter with no ValueType configured uses the Value path. If it
        /// is set to null, CreatePropertyValue falls into its default branch and throws.
        /// </summary>
        private PropertySetterValueType? _Type = PropertySetterValueType.Value;

        /// <summary>
        /// Function used to evaluate the final value.
        /// </summary>
        [DataMember(Order = 3, Name = "Function")]
        [ValueSetter(Hidden = true, ShowWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }")]
        public virtual TypedValueFunctionSetter Function { get => _Function; set => _Function = value; }
        private TypedValueFunctionSetter _Function;

        /// <summary>
        /// Value that should be set to the property.
        /// </summary>
        [DataMember(Order = 3, Name = "Value")]
        [ValueSetter(Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }", AllowedModes = new[] { TypedValueSettingMode.ValueFromProperty, TypedValueSettingMode.TextInput, TypedValueSettingMode.SelectValue }, IsRequired = false, DefaultValue = null, PropertyDefReferencePath = ".parent._children{.key == 'Property' }")]
        public override TypedValueSetter Value { get => _Value; set => _Value = value; }
        /// <summary>
        /// Starts in ValueFromProperty mode rather than null, so an unconfigured setter still
        /// carries a TypedValueSetter.
        /// </summary>
        private TypedValueSetter _Value = new TypedValueSetter() { Mode = TypedValueSettingMode.ValueFromProperty };

        [DataMember(Order = 5, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor(Label = "Multi select lookup behaviour", HelpText = "If property is multi select lookup, defines how it is updated.", IsRequired = false, DefaultValue = MultiSelectLookupBehaviour.Overwrite, Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }")]
        public virtual MultiSelectLookupBehaviour MultiSelectLookupBehaviour { get => _MultiSelectLookupBehaviour; set => _MultiSelectLookupBehaviour = value; }
        /// <summary>
        /// The field has no initializer and holds the enum's zero value; the Overwrite default is
        /// declared only on the editor attribute.
        /// </summary>
        private MultiSelectLookupBehaviour _MultiSelectLookupBehaviour;

        /// <summary>
        /// Creates the property value.
        /// </summary>
        /// <param name="obj">The reference object version.</param>
        /// <param name="target">The target object for multi select lookups to fix targets values when this is multi select lookup.</param>
        /// <returns>
        /// Updated property values.
        /// </returns>
        public virtual PropertyValue CreatePropertyValue(MFiles.VAF.Common.ObjVerEx obj, MFiles.VAF.Common.ObjVerEx target)
        {
            // Fails before any vault access, because both branches below and the value-list lookup
            // dereference obj.
            if (obj == null)
                throw new System.Exception("Cannot create property from null reference object.");

            var propertyId = Property;

            // Also rejects an identifier that has not resolved to a vault ID, since later steps
            // use Property.ID. The message includes the identifier.
            if (propertyId == null || !Property.IsIDAvailable)
                throw new System.Exception(string.Format("Property {0} not resolved.", Property));

            PropertyValue propertyValue;

            switch (this.Type)
            {
                case PropertySetterValueType.Value:
                    // Passes this setter as the source of both the property and the configured
                    // Value.
                    propertyValue = obj.CreatePropertyValue(this, obj.Vault, true);
                    break;
                case PropertySetterValueType.Function:
                    // A null Function yields a null propertyValue; for value-list properties this
                    // makes newValues null below.
                    propertyValue = this.Function?.CreatePropertyValue(obj, this.Property);
                    break;
                default:
                    throw new System.Exception(string.Format("Unrecognized property setter type {0}.", Type));
            }

            // The definition is needed only to tell whether the property is a lookup, which
            // decides whether merging is required.
            var propertyDef = obj.Vault?.PropertyDefOperations?.GetPropertyDef(this.Property);

            // Properties not based on a value list, or whose definition is missing, are returned
            // as built, without any merging.
            if (propertyDef == null || !propertyDef.BasedOnValueList)
            {
                return propertyValue;
            }

            // Without a target there are no existing lookups to merge with.
            var currentValue = target != null && propertyDef != null ? target.GetProperty(propertyDef.ID) : null;

            // An empty value stands in for a missing current value, so currentItemIDs is an empty
            // sequence.
            if (currentValue == null)
                currentValue = propertyId.ID.CreateEmptyPropertyValue(obj.Vault);

            // Item IDs are extracted from the existing and the new lookups; Select is deferred, so
            // enumeration happens inside the behaviour call.
            var currentItemIDs = currentValue?.TypedValue?.GetValueAsLookups()?.Cast<Lookup>()?.Select(l => l.Item);
            var newValues = propertyValue?.TypedValue?.GetValueAsLookups()?.Cast<Lookup>()?.Select(l => l.Item);

            // Example: if the target holds items 3 and 5 and the new value holds 7, the behaviour
            // receives {3, 5} and {7} and builds the final value from them.
            return this.MultiSelectLookupBehaviour.ApplyMultiSelectLookupBehaviour(propertyDef, obj.Vault, currentItemIDs, newValues);
        }
    }
}
