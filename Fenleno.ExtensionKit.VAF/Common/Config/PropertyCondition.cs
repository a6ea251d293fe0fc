/*
 * Describes one condition on a property value: which property, which comparison operator and which
 * expected value. The operator is stored as text so the configuration editor can offer it as a
 * list of options, and it is converted to the M-Files condition type when read. CreateTypedValue
 * looks up the property definition in the vault and builds the expected value in the mode chosen
 * in the value setter. When that mode is dynamic, it reads the value from the source object.
 */
using MFiles.VAF.Configuration;
using MFilesAPI;
using System;
using System.Runtime.Serialization;
using Fenleno.VAF.Helpers;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    [JsonConfEditor(NameMember = "Property")]
    public class PropertyCondition
    {
        [DataMember(Order = 1, Name = "Property")]
        [MFPropertyDef(Required = true)]
        [JsonConfEditor(HelpText = "Property whose value condition will be checked.")]
        public MFIdentifier Property { get; set; }

        /// <summary>
        /// Each option value is the exact name of an MFConditionType member, which is what lets
        /// ConditionType parse it.
        /// </summary>
        string _operator = "MFConditionTypeEqual";

        [DataMember(Order = 2, IsRequired = false, Name = "Operator")]
        [JsonConfEditor(TypeEditor = "options", Options =
@"{selectOptions:[{label:""="", value:""MFConditionTypeEqual""},{label:""!="", value:""MFConditionTypeNotEqual""},{label:"">"", value:""MFConditionTypeGreaterThan""},{label:""<"", value:""MFConditionTypeLessThan""},{label:"">="", value:""MFConditionTypeGreaterThanOrEqual""},{label:""<="", value:""MFConditionTypeLessThanOrEqual""},{label:""Contains"", value:""MFConditionTypeContains""},{label:""DoesNotContain"", value:""MFConditionTypeDoesNotContain""},{label:""StartsWith"", value:""MFConditionTypeStartsWith""},{label:""DoesNotStartWith"", value:""MFConditionTypeDoesNotStartWith""}]}", DefaultValue = "MFConditionTypeEqual", HelpText = "Operator to apply in comparison of actual and expected property value")]
        public string Operator { get => _operator; set => _operator = value; }

        /// <summary>
        /// Parses the stored text into the enum, and falls back to equality when the text does not
        /// parse; for example "MFConditionTypeLessThan" gives LessThan, but "Bogus" gives Equal.
        /// </summary>
        [IgnoreDataMember]
        public MFConditionType ConditionType => Enum.TryParse(Operator, out MFConditionType conditionType) ? conditionType : MFConditionType.MFConditionTypeEqual;

        [DataMember(Order = 3)]
        [ValueSetter(Hidden = true, IsRequired = true, AllowedModes = new TypedValueSettingMode[] { TypedValueSettingMode.CreateEmptyTypedValue, TypedValueSettingMode.CreateDynamicTypedValue, TypedValueSettingMode.CreateStaticTypedValue }, PropertyDefReferencePath = ".parent._children{.key == 'Property' }", ShowWhen = ".parent._children{.key == 'Property' && .value != '' }", HelpText = "Expected property value. Can be static or dynamic.")]
        public TypedValueSetter Value { get; set; }

        /// <summary>
        /// Returns null rather than throwing when no expected value or no mode is configured, so
        /// callers must handle a null result. The property definition is fetched before those
        /// checks, so a property that cannot be found is reported even when no value is set.
        /// </summary>
        public TypedValue CreateTypedValue(ObjVerEx source, Vault vault)
        {
            TypedValue evalValue = null;

            // validate setter vs property datatype
            PropertyDef evalProp = vault.PropertyDefOperations.GetPropertyDef(Property.ID);
            if(evalProp == null)
            {
                throw new Exception("Could not find property.");
            }

            if(Value == null)
            {
                return evalValue;
            }

            TypedValueSettingMode? evalMode = Value?.Mode;

            if (!evalMode.HasValue)
            {
                return evalValue;
            }

            // A mode outside these three cases leaves evalValue null, and null is returned.
            switch (evalMode.Value)
            {
                // The empty value is created from the property's data type, so its kind matches
                // the property being compared.
                case TypedValueSettingMode.CreateEmptyTypedValue:
                    evalValue = TypedValueCreate.CreateEmptyTypedValue(evalProp.DataType);
                    break;
                case TypedValueSettingMode.CreateStaticTypedValue:
                    evalValue = Value.CreateStaticTypedValue(vault);
                    break;
                case TypedValueSettingMode.CreateDynamicTypedValue:
                    // get target property
                    evalValue = Value.CreateDynamicTypedValue(source, evalProp.DataType, evalProp.ValueList, vault);
                    break;
            }
            return evalValue;
        }
    }
}
