using System;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters;
using MFiles.VAF.Configuration;

namespace Fenleno.ExtensionKit.VAF.Config.Common.PropertySetters
{
    /// <summary>
    /// Used when expression is not allowed in property setter configuration.
    /// </summary>
    public class StaticPropertySetter : PropertySetter
    {
        /// <summary>
        /// Value that should be set to the property.
        /// </summary>
        [DataMember(Order = 3, Name = "Value")]
        [ValueSetter(Hidden = false, HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }", AllowedModes = new[] { TypedValueSettingMode.ValueFromProperty, TypedValueSettingMode.SelectValue }, IsRequired = false, PropertyDefReferencePath = ".parent._children{.key == 'Property' }")]
        public override TypedValueSetter Value { get => _Value; set => _Value = value; }
        /// <summary>
        /// Starts null, unlike the base setter's field. Text input is not among the allowed modes.
        /// </summary>
        private TypedValueSetter _Value;
    }


}
