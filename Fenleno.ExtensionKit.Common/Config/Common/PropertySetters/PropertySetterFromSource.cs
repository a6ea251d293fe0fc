/*
 * Produces one M-Files property value for a configured property, in one of two modes. In
 * FromSource mode it copies the property's current value from a given object. In SetValue mode it
 * hands the object to the base setter's value creation. The Mode value also drives the
 * configuration editor: Type, Function, Value and the multi-select behaviour stay hidden unless
 * Mode is SetValue, and the last three also depend on the chosen ValueType.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Common;
using MFilesAPI;
using System;
using System.Runtime.Serialization;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    [DataContract]
    public class PropertySetterFromSource : PropertySetter
    {
        private PropertySetterFromSourceMode mode;
        private PropertySetterValueType? type;
        /// <summary>
        /// An instance created with new starts with a Constant-mode value setter rather than a null
        /// Value.
        /// </summary>
        private TypedValueSetter typedValue = new TypedValueSetter() { Mode = TypedValueSettingMode.Constant };
        private TypedValueFunctionSetter function;
        private MultiSelectLookupAndTextBehaviour multiSelectLookupBehaviour;

        /// <summary>
        /// The editor default is FromSource, the same mode that a configuration without a stored
        /// Mode gets.
        /// </summary>
        [DataMember(Order = 1, Name = "Mode")]
        [JsonConfEditor(Label = "Mode", DefaultValue = PropertySetterFromSourceMode.FromSource)]
        public virtual PropertySetterFromSourceMode Mode { get => this.mode; set => this.mode = value; }

        /// <summary>
        /// Hidden in the editor until the sibling Mode entry equals SetValue; it then chooses
        /// whether Function or Value is shown.
        /// </summary>
        [DataMember(Order = 2, Name = "ValueType")]
        [JsonConfEditor
        (
            Label = "Value type",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'Mode' && .value == 'SetValue' }"
        )]
        public override PropertySetterValueType? Type { get => this.type; set => this.type = value; }

        [DataMember(Order = 3, Name = "Function")]
        [ValueSetter
        (
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent.{._children{ .key == 'Mode' && .value == 'SetValue' } &&._children{ .key == 'ValueType' && .value == 'Function' }}"
        )]
        public override TypedValueFunctionSetter Function { get => this.function; set => this.function = value; }

        /// <summary>
        /// PropertyDefReferencePath points the value editor at the sibling Property entry, so the
        /// editor can check the value against that property definition; only Constant, Guid and
        /// DynamicExpressionOrValue modes are offered.
        /// </summary>
        [DataMember(Order = 3, Name = "Value")]
        [ValueSetter
        (
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent.{._children{ .key == 'Mode' && .value == 'SetValue' } &&._children{ .key == 'ValueType' && .value == 'Value' }}",
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }",
            AllowedModes = new TypedValueSettingMode[] {
                TypedValueSettingMode.Constant,
                TypedValueSettingMode.Guid,
                TypedValueSettingMode.DynamicExpressionOrValue
            }
        )]
        public override TypedValueSetter Value { get => this.typedValue; set => this.typedValue = value; }

        /// <summary>
        /// Shown under the same condition as Value, and defaults to Overwrite in the editor.
        /// </summary>
        [DataMember(Order = 5, Name = "MultiSelectLookupBehaviour")]
        [JsonConfEditor
        (
            IsRequired = false,
            Hidden = true,
            ShowWhen = ".parent.{._children{ .key == 'Mode' && .value == 'SetValue' } &&._children{ .key == 'ValueType' && .value == 'Value' }}",
            DefaultValue = MultiSelectLookupAndTextBehaviour.Overwrite
        )]
        public override MultiSelectLookupAndTextBehaviour MultiSelectLookupBehaviour { get => multiSelectLookupBehaviour; set => multiSelectLookupBehaviour = value; }

        /// <summary>
        /// obj is the object read from; target is passed on unchanged to the base setter in
        /// SetValue mode and not used in FromSource mode.
        /// </summary>
        public MFilesAPI.PropertyValue CreatePropertyValue
        (
            ObjVerEx obj,
            ObjVerEx target
        )
        {
            switch (this.Mode)
            {
                case PropertySetterFromSourceMode.FromSource:
                    // A missing source object yields no value rather than an exception.
                    if (obj == null)
                        return null;
                    return obj.GetProperty(this.Property);                

                case PropertySetterFromSourceMode.SetValue:
                    // Wraps the single object in a one-element array, because the base overload
                    // takes a sequence of source objects.
                    return base.CreatePropertyValue(new[] { obj }, target);
            }
            // Reached for any Mode outside the two cases, for example an integer stored in
            // configuration that matches no enum member.
            throw new ArgumentOutOfRangeException(nameof(this.Mode), "Invalid property setter mode set in configuration.");
        }
    }
}
