/*
 * Configures a property and a value that are resolved from the vault alone, with no source or
 * target object. Only Property and Value are serialized. Type is ignored by serialization and
 * keeps its in-code default of Value unless code changes it. CreatePropertyValue checks the vault
 * and property reference first, then builds the value from the property ID.
 */
using MFiles.VAF.Configuration;
using MFiles.VAF.Core;
using MFilesAPI;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers.Config;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    public sealed class StaticPropertySetter : Fenleno.VAF.Helpers.Config.PropertySetter
    {
        private MFIdentifier property;
        /// <summary>
        /// Type is not serialized, so a deserialized setter gets this default only if field
        /// initializers run.
        /// </summary>
        private PropertySetterValueType? type = PropertySetterValueType.Value;
        private TypedValueSetter typedValue;

        /// <summary>
        /// Order 0 places the property before its value, which refers back to it through
        /// PropertyDefReferencePath.
        /// </summary>
        [DataMember(Order = 0, Name = "Property")]
        [MFPropertyDef()]
        public sealed override MFIdentifier Property { get => property; set => property = value; }

        [IgnoreDataMember]
        public PropertySetterValueType? Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// The value editor resolves its data type from the sibling Property entry; only Constant
        /// and DynamicExpressionOrValue modes are offered.
        /// </summary>
        [DataMember(Order = 3, Name = "Value")]
        [ValueSetter
        (
            IsRequired = false,
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }",
            AllowedModes = new TypedValueSettingMode[]
            {
                TypedValueSettingMode.Constant,
                TypedValueSettingMode.DynamicExpressionOrValue
            }
        )]
        public override TypedValueSetter Value { get => this.typedValue; set => this.typedValue = value; }

        /// <summary>
        /// Throws a plain Exception for a null vault or for a property whose ID could not be
        /// resolved, before building the value.
        /// </summary>
        public MFilesAPI.PropertyValue CreatePropertyValue(Vault vault)
        {
            if (vault == null)
                throw new System.Exception("Invalid vault reference.");

            if (Property == null || !Property.IsIDAvailable)
                throw new System.Exception($"Property {this.Property} not resolved.");

            return this.Value.CreateStaticPropertyValue(Property.ID, vault, true);
        }
    }
}
