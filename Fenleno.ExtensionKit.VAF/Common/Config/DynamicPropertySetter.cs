/*
 * Defines a configuration entry whose Value may be cleared or given as an expression, evaluated
 * against the property chosen in the sibling Property field. The editor hides the Value when the
 * sibling ValueType is Function.
 */
using MFiles.VAF.Configuration;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.PropertySetters;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    public class DynamicPropertySetter : PropertySetter
    {
        private TypedValueSetter _Value;
        [DataMember(Order = 3, Name = "Value")]
        [ValueSetter(Hidden = false,
            HideWhen = ".parent._children{ .key == 'ValueType' && .value == 'Function' }",
            AllowedModes = new TypedValueSettingMode[] { TypedValueSettingMode.Clear, TypedValueSettingMode.Expression },
            IsRequired = false,
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }")]
        public override TypedValueSetter Value { get => _Value; set => _Value = value; }
    }
}
