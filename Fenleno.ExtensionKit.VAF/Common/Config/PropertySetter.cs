/*
 * Configures how one property value is produced for a target object, either through a typed value
 * setter or through a function setter, as chosen by Type. CreatePropertyValue builds the value
 * from a source object. When Append is selected and a target is given, it puts the target's
 * current lookups before the new ones, so a multi-select lookup grows instead of being replaced.
 * CreatePropertyValues applies a whole list of setters to the same source and target.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;
using MFiles.VAF.Common;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class PropertySetter : Fenleno.VAF.Helpers.Config.PropertySetter
    {

        /// <summary>
        /// The override is sealed, so classes derived from this one cannot override Property again.
        /// </summary>
        [DataMember(Order = 1, Name = "Property")]
        [MFPropertyDef()]
        public sealed override MFIdentifier Property { get; set; }

        [DataMember(Order = 3, Name = "ValueType")]
        [JsonConfEditor(DefaultValue = PropertySetterValueType.Value, Label = "Value type")]
        public PropertySetterValueType Type { get; set; }

        // default is empty typed value
        TypedValueSetter _value = new TypedValueSetter
        {
            Mode = TypedValueSettingMode.CreateEmptyTypedValue
        };

        /// <summary>
        /// Used, and shown in the editor, only when Type is Function; it has no initializer, so it
        /// stays null unless configured.
        /// </summary>
        [DataMember(Order = 4, Name = "Function")]
        [ValueSetter(Hidden = true, ShowWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }")]
        public TypedValueFunctionSetter Function { get; set; }

        [DataMember(Order = 5, Name = "Value")]
        // when creating a property value with setter of type value, user will always want to select from
        // static, dynamic, or clear mode
        [ValueSetter(Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }", AllowedModes = new TypedValueSettingMode[] { TypedValueSettingMode.CreateEmptyTypedValue, TypedValueSettingMode.CreateDynamicTypedValue, TypedValueSettingMode.CreateStaticTypedValue }, IsRequired = false, DefaultValue = null, PropertyDefReferencePath = ".parent._children{.key == 'Property' }")]
        public override TypedValueSetter Value { get => _value; set => _value = value; }

        /// <summary>
        /// Hidden for function setters; Append takes effect in CreatePropertyValue only when a
        /// target object is passed.
        /// </summary>
        [DataMember(Order = 5, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor(IsRequired = false, DefaultValue = MultiSelectLookupBehaviour.Overwrite, Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }")]
        public MultiSelectLookupBehaviour MultiSelectLookupBehaviour { get; set; }

        /// <summary>
        /// The projection is lazy, so each setter runs, and can throw, only when the result is
        /// enumerated; a null setter list yields null rather than an empty sequence.
        /// </summary>
        public static IEnumerable<PropertyValue> CreatePropertyValues(IEnumerable<PropertySetter> setters, ObjVerEx obj, ObjVerEx target)
            => setters?.Select(s => s.CreatePropertyValue(obj, target));

        public virtual PropertyValue CreatePropertyValue(ObjVerEx obj, ObjVerEx target)
        {
            if(obj == null)
            {
                throw new Exception("Cannot create property from null reference object.");
            }

            PropertySetterValueType type = Type;
            PropertyValue propVal;

            switch (type)
            {
                case PropertySetterValueType.Value:
                    // Passes the whole setter to the helper, and the value is built against the
                    // source object's own vault.
                    propVal = PropertyValueCreation.CreatePropertyValue(obj, this, obj.Vault);
                    break;
                case PropertySetterValueType.Function:
                    propVal = Function.CreatePropertyValue(obj, Property);
                    break;
                default:
                    throw new Exception($"Unrecognized property setter type {Type}.");
            }

            // Merges the existing and new lookups: if the target holds lookups A and B and the new
            // value is C, the returned value holds A, B, C in that order. Without a target, or
            // with Overwrite, the new value is returned unchanged.
            if(MultiSelectLookupBehaviour == MultiSelectLookupBehaviour.Append && target != null)
            {
                PropertyValue existingValue = target.GetProperty(Property);
                if(existingValue == null)
                {
                    // A target that lacks the property contributes an empty lookup list, so only
                    // the new lookups remain.
                    existingValue = PropertyValueCreation.CreateEmptyPropertyValue(Property.ID, obj.Vault);
                }
                Lookups check = existingValue.TypedValue.GetValueAsLookups().AddRange(propVal.TypedValue.GetValueAsLookups());
                propVal.TypedValue.SetValueToMultiSelectLookup(check);
            }

            return propVal;
        }
    }
}
