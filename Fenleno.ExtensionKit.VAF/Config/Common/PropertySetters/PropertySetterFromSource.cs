/*
 * Extends the property setter with a Mode. CopyValue returns the reference object's own value of
 * the configured property. SetValue runs the full base pipeline. The overrides re-declare Type,
 * Function, Value and MultiSelectLookupBehaviour so the editor shows them only in SetValue mode.
 * Each override has its own backing field, so the base class fields are not read through these
 * properties.
 */
using MFiles.VAF;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Serilog;
using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common;
using Fenleno.ExtensionKit.VAF.Config.Common.Settings;
using Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters;
using Fenleno.ExtensionKit.VAF.Config.Common.TypedValueSetters;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters
{
    [DataContract]
    public class PropertySetterFromSource : PropertySetter
    {

        private PropertySetterFromSourceMode _Mode;

        [DataMember(Order = 1, Name = "Mode")]
        [JsonConfEditor(DefaultValue = PropertySetterFromSourceMode.FromSource, Label = "Mode")]
        public virtual PropertySetterFromSourceMode Mode { get => _Mode; set => _Mode = value; }

        /// <summary>
        /// Type of the value. 
        /// </summary>
        [DataMember(Order = 2, Name = "ValueType")]
        [JsonConfEditor(Label = "Value type", Hidden = true, ShowWhen = ".parent._children{ .key == 'Mode' && .value == 'SetValue' }")]
        public override PropertySetterValueType? Type { get => _Type; set => _Type = value; }
        /// <summary>
        /// No initializer, unlike the base class, so Type stays null unless configured. In SetValue
        /// mode, a null Type makes the base switch throw "Unrecognized property setter type".
        /// </summary>
        private PropertySetterValueType? _Type;

        /// <summary>
        /// Function used to evaluate the final value.
        /// </summary>
        [DataMember(Order = 3, Name = "Function")]
        [ValueSetter(IsRequired = false, Hidden = true, ShowWhen = ".parent.{._children{ .key == 'Mode' && .value == 'SetValue' } &&._children{ .key == 'ValueType' && .value == 'Function' }}")]
        public override TypedValueFunctionSetter Function { get => _Function; set => _Function = value; }
        private TypedValueFunctionSetter _Function;

        /// <summary>
        /// Value that should be set to the property.
        /// </summary>
        [DataMember(Order = 3, Name = "Value")]
        [ValueSetter(IsRequired = false, Hidden = true, ShowWhen = ".parent.{._children{ .key == 'Mode' && .value == 'SetValue' } &&._children{ .key == 'ValueType' && .value == 'Value' }}", AllowedModes = new[] { TypedValueSettingMode.ValueFromProperty, TypedValueSettingMode.TextInput, TypedValueSettingMode.SelectValue }, 
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }")]
        public override TypedValueSetter Value { get => _Value; set => _Value = value; }
        /// <summary>
        /// Defaults to ValueFromProperty mode, the same as the base class.
        /// </summary>
        private TypedValueSetter _Value = new TypedValueSetter() { Mode = TypedValueSettingMode.ValueFromProperty };

        /// <summary>
        /// Shown only when Mode is SetValue and ValueType is Value, because neither CopyValue nor a
        /// function applies the lookup merge settings.
        /// </summary>
        [DataMember(Order = 5, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor(IsRequired = false, Hidden = true, ShowWhen = ".parent.{._children{ .key == 'Mode' && .value == 'SetValue' } &&._children{ .key == 'ValueType' && .value == 'Value' }}", DefaultValue = MultiSelectLookupBehaviour.Overwrite)]
        public override MultiSelectLookupBehaviour MultiSelectLookupBehaviour { get => _MultiSelectLookupBehaviour; set => _MultiSelectLookupBehaviour = value; }
        private MultiSelectLookupBehaviour _MultiSelectLookupBehaviour;


        public override PropertyValue CreatePropertyValue( ObjVerEx obj, ObjVerEx target)
        {

            switch (Mode)
            {
                // Returns the reference object's value of the same property as is: there is no ID
                // check, no value-list merge, and target is ignored. A null obj gives null here,
                // whereas the base path throws.
                case PropertySetterFromSourceMode.CopyValue:
                    if (obj == null)
                        return null;
                    return obj.GetProperty(Property);

                case PropertySetterFromSourceMode.SetValue:
                    // Validation, building and lookup merging all happen in the base class, which
                    // dispatches on the overridden Type, Function and Value.
                    return base.CreatePropertyValue(obj, target);
                default:
                    // Any Mode other than CopyValue or SetValue, including an unset zero value,
                    // ends up here.
                    throw new ArgumentOutOfRangeException("Mode", "Invalid property setter mode set in configuration.");
            }

        }
    }
}
