/*
 * Defines a configurable condition that compares one property of an object against an expected
 * value, using one of six comparison operators. The expected value is either a simple value set in
 * the editor or the result of a math function applied to parameter values. Matches reads the
 * actual value from the target object and calls CreateTypedValue. CreateTypedValue looks up the
 * property definition in the vault, then hands off to the simple or calculated builder based on
 * ValueType. IsValid reports whether the configuration is complete enough to evaluate.
 */
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters;
using Fenleno.ExtensionKit.Common.Functions;

namespace Fenleno.ExtensionKit.Common.Config.Common.Conditions
{
    [DataContract]
    [JsonConfEditor(NameMember = nameof(MathPropertyCondition.Property))]
    public class MathPropertyCondition : PropertyConditionBase<MFConditionType>, ICondition
    {
        [DataMember(Order = 0, Name = "ConditionFor")]
        [JsonConfEditor(
            Label = "Condition for",
            IsRequired = false,
            DefaultValue = ValueFrom.Source,
            HelpText = "Whether to check this condition against trigger source object or against vault search.")]
        public override ValueFrom ConditionFor { get; set; }

        /// <summary>
        /// Chooses which object supplies dynamic values for a simple expected value: Source uses
        /// the source object, VaultSearch uses the search-result object. It is set independently of
        /// ConditionFor.
        /// </summary>
        [DataMember(Order = 1, Name = "DynamicValuesFrom")]
        [JsonConfEditor(
            Label = "Dynamic values from",
            IsRequired = false,
            DefaultValue = ValueFrom.Source,
            HelpText = "Whether to check this condition against trigger source object or against vault search.")]
        public ValueFrom DynamicValuesFrom { get; set; }

        [DataMember(Order = 3, IsRequired = false, Name = "Operator")]
        [JsonConfEditor(
            TypeEditor = "options",
            Options = "{selectOptions:[" +
                  "{label:\"=\", value:\"MFConditionTypeEqual\"}," +
                  "{label:\"!=\", value:\"MFConditionTypeNotEqual\"}," +
                  "{label:\">\", value:\"MFConditionTypeGreaterThan\"}," +
                  "{label:\"<\", value:\"MFConditionTypeLessThan\"}," +
                  "{label:\">=\", value:\"MFConditionTypeGreaterThanOrEqual\"}," +
                  "{label:\"<=\", value:\"MFConditionTypeLessThanOrEqual\"}" +
                  "]}",
            DefaultValue = "MFConditionTypeEqual",
            HelpText = "Operator to apply in comparison of actual and expected property value")]
        public override string OperatorDropdown { get; set; } = "MFConditionTypeEqual";

        [IgnoreDataMember]
        public override MFConditionType Operator
        {
            get
            {
                // Falls back to Equal when OperatorDropdown is null, empty or not parseable as an
                // MFConditionType, so a bad stored value never throws here.
                if (!Enum.TryParse(OperatorDropdown, out MFConditionType result))
                {
                    return MFConditionType.MFConditionTypeEqual;
                }

                return result;
            }
        }

        /// <summary>
        /// Stays null until chosen; a null value makes IsValid false and makes CreateTypedValue
        /// return null.
        /// </summary>
        [DataMember(Order = 4, Name = "ValueType")]
        [JsonConfEditor(
            IsRequired = true,
            Label = "Value type",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Property' && .value != '' } }",
            HelpText = "Type of value to use in condition: \n" +
                  "- Simple: constant or direct, static or dynamic, property value \n" +
                  "- Calculated: result of calculation using constants and/or property values ")]
        public PropertyConditionValueType? ValueType { get; set; }

        [DataMember(Order = 5, Name = "SimpleValue")]
        [ValueSetter(
            Hidden = true,
            IsRequired = false,
            AllowedModes = new TypedValueSettingMode[] { TypedValueSettingMode.DisplayValue, TypedValueSettingMode.DateAndTime, TypedValueSettingMode.PreDefinedValue },
            PropertyDefReferencePath = ".parent._children{.key == 'Property' }",
            ShowWhen = ".parent{ ._children{ .key == 'Property' && .value != '' } && ._children{ .key == 'ValueType' && .value == 'SimpleValue' }}",
            HelpText = "Expected property value. Can be static or dynamic.")]
        public override TypedValueSetter Value { get; set; }

        /// <summary>
        /// Read only on the CalculatedValue path, where Factory.GetMathFunction turns it into the
        /// function that computes the expected value.
        /// </summary>
        [DataMember(Order = 5, Name = "Function")]
        [JsonConfEditor(
            Label = "Function",
            DefaultValue = NumericFunctions.Sum,
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Property' && .value != '' } && ._children{ .key == 'ValueType' && .value == 'CalculatedValue' }}",
            HelpText = "Function to use in expected value calculation.")]
        public NumericFunctions Function { get; set; }

        /// <summary>
        /// Each parameter can yield zero, one or several values; CreateCalculatedTypedValue
        /// flattens them, in order, into one list.
        /// </summary>
        [DataMember(Order = 6, Name = "FunctionParameters")]
        [JsonConfEditor(
            Label = "Function parameters",
            ChildName = "Parameter",
            Hidden = true,
            ShowWhen = ".parent{ ._children{ .key == 'Property' && .value != '' } && ._children{ .key == 'ValueType' && .value == 'CalculatedValue' }}",
            HelpText = "Function parameters used in expected value calculation.")]
        public IEnumerable<NumericFunctionParameterExt> FunctionParameters { get; set; }

        /// <summary>
        /// SimpleValue needs a property with an ID and a non-null Value. CalculatedValue needs a
        /// property with an ID and parameters that pass FunctionParametersValid. Any other case is
        /// invalid.
        /// </summary>
        public bool IsValid()
            => ValueType switch
            {
                null => false,
                PropertyConditionValueType.SimpleValue => Property is { IsIDAvailable: true } && Value != null,
                PropertyConditionValueType.CalculatedValue => Property is { IsIDAvailable: true } && FunctionParametersValid(),
                _ => false
            };

        /// <summary>
        /// True when the list is null, when it is empty, or when no entry is null or invalid. For
        /// example, three parameters with one invalid entry give false.
        /// </summary>
        public bool FunctionParametersValid()
            => FunctionParameters == null || !FunctionParameters.Any() || FunctionParameters.Any(p => p is null || !p.IsValid()) is false;

        public override bool Matches(ObjVerEx obj)
        {
            // Uses the same object both as the target holding the actual value and as the source
            // of dynamic expected values.
            return Matches(obj, obj);
        }

        public override bool Matches(ObjVerEx targetObj, ObjVerEx sourceObj)
        {
            var actualValue = targetObj?.GetProperty(Property)?.TypedValue;
            // The target object is passed in the search-result slot, so VaultSearch dynamic values
            // are read from targetObj and Source values from sourceObj.
            var expected = CreateTypedValue(sourceObj, targetObj);
            return Matches(actualValue, expected);
        }

        public TypedValue CreateTypedValue(ObjVerEx source, ObjVerEx searchResult)
        {
            // Either object can supply the vault, which lets a missing source still resolve
            // through the search result.
            var vault = source?.Vault ?? searchResult?.Vault;
            if (vault?.PropertyDefOperations is null || Property is not { IsIDAvailable: true })
            {
                return null;
            }

            // The property definition's data type is passed to both builders as the type the
            // expected value should have.
            var pdef = vault.PropertyDefOperations.GetPropertyDef(Property.ID);
            if (pdef is null)
            {
                return null;
            }

            // A null ValueType, or any value other than the two handled here, falls through and
            // returns null.
            if (ValueType is { } valueType)
            {
                if (valueType == PropertyConditionValueType.SimpleValue)
                {
                    return CreateSimpleTypedValue(source, searchResult, pdef.DataType);
                }

                if (valueType == PropertyConditionValueType.CalculatedValue)
                {
                    return CreateCalculatedTypedValue(source, searchResult, pdef.DataType);
                }
            }

            return null;
        }

        public TypedValue CreateSimpleTypedValue(ObjVerEx source, ObjVerEx searchResult, MFDataType targetDataType)
        {
            // Any DynamicValuesFrom value other than Source or VaultSearch produces null.
            switch (DynamicValuesFrom)
            {
                case ValueFrom.Source:
                    return CreateTypedValue(source);
                case ValueFrom.VaultSearch:
                    return CreateTypedValue(searchResult);
            }
            return null;
        }

        public TypedValue CreateCalculatedTypedValue(ObjVerEx source, ObjVerEx searchResult, MFDataType targetDataType)
        {
            TypedValue result = new TypedValue();
            // Starts as a typed NULL of the property's data type, so an empty parameter list still
            // returns a value of the right type rather than a C# null.
            result.SetValueToNULL(targetDataType);
            Vault vault;
            IList<TypedValue> parameterValues;

            // Runs once; the do/while(false) only exists so that break can skip the calculation
            // when there are no parameter values.
            do
            {
                vault = source?.Vault ?? searchResult?.Vault;
                // Null parameters are dropped and each parameter's values are appended. For
                // example, parameters yielding [2] and [3, 4] give the list [2, 3, 4].
                parameterValues
                    = FunctionParameters?
                        .Where(p => p is not null)
                        .SelectMany(p => p.GetParameterValues(source, searchResult))
                        .ToList()
                    ?? new List<TypedValue>();
                if (!parameterValues.Any())
                {
                    break;
                }
                else
                {
                    IFunction function = Factory.GetMathFunction(Function, FunctionParameters);
                    // The first parameter value's data type is used as the input type for the
                    // whole list. If the factory returns no function, the result is a C# null, not
                    // a typed NULL.
                    result = function is null ? null : function.Calculate(parameterValues, parameterValues.First().DataType, targetDataType, vault: vault);
                }
            } while (false);

            return result;
        }
    }
}
