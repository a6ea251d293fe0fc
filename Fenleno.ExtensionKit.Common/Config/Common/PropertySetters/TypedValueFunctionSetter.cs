/*
 * Works out a new value for a target property by applying a configured function to operands read
 * from an object. FunctionsGroup chooses two things: the parameters object that
 * GetFunctionParameters reads, and the function that GetFunction asks Factory to build. Settings
 * for the other groups stay in the configuration but are not used. CreatePropertyValue looks up
 * the target property definition, calls Calculate and wraps the result with PropertyValueCreation.
 * Calculate starts from a NULL of the target's data type, so a group with no parameters configured
 * produces an empty value instead of an error.
 */
using MFilesAPI;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters;
using Fenleno.ExtensionKit.Common.Functions;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Config.Common.PropertySetters
{
    // Calculate new value for the targetPropertyDef property using the provided parameters
    [DataContract()]
    public class TypedValueFunctionSetter
    {
        /// <summary>
        /// Function group
        /// </summary>
        [DataMember(Name = nameof(FunctionsGroup))]
        [JsonConfEditor(Label = "Functions group", DefaultValue = FunctionsGroup.Text)]
        public FunctionsGroup FunctionsGroup { get; set; }

        /// <summary>
        /// Text function
        /// </summary>
        [DataMember(Name = nameof(TextFunction))]
        [JsonConfEditor(Label="Function", DefaultValue = TextFunctions.Concatenate, Hidden = false, HideWhen = ".parent._children{ .key == 'FunctionsGroup' && .value != 'Text' }")]
        public TextFunctions TextFunction { get; set; }

        /// <summary>
        /// Parameters for text function
        /// </summary>
        [DataMember(Name = nameof(TextFunctionParameters))]
        [JsonConfEditor(Label="Function parameters", ChildName = "Parameter", Hidden = false, HideWhen = ".parent._children{ .key == 'FunctionsGroup' && .value != 'Text' }")]
        public TextFunctionParemeters TextFunctionParameters { get; set; } = null;

        /// <summary>
        /// Regex function
        /// </summary>
        [DataMember(Name = nameof(RegexFunction))]
        [JsonConfEditor(Label = "Function", DefaultValue = RegexFunctions.Extract, Hidden = true, ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Regex' }")]
        public RegexFunctions RegexFunction { get; set; }

        /// <summary>
        /// Parameters for Regex function
        /// </summary>
        [DataMember(Name = nameof(RegexFunctionParameters))]
        [JsonConfEditor(Label = "Function parameters", ChildName = "Parameter", Hidden = true, ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Regex' }")]
        public RegexFunctionParemeters RegexFunctionParameters { get; set; } = null;

        /// <summary>
        /// Numeric function
        /// </summary>
        [DataMember(Name = nameof(NumericFunction))]
        [JsonConfEditor(Label = "Function", DefaultValue = NumericFunctions.Sum, Hidden = true, ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Numeric' }")]
        public NumericFunctions NumericFunction { get; set; }

        /// <summary>
        /// Parameters for numeric functions
        /// </summary>
        [DataMember(Name = nameof(NumericFunctionParameters))]
        [JsonConfEditor(Label = "Function parameters", ChildName = "Parameter", Hidden = true, ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Numeric' }")]
        public NumericFunctionParameters NumericFunctionParameters { get; set; } = null;

        /// <summary>
        /// Date function
        /// </summary>
        [DataMember(Name = nameof(DateFunction))]
        [JsonConfEditor(Label="Function", DefaultValue = DateFunctions.AddDays, Hidden = true, ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Date' }")]
        public DateFunctions DateFunction { get; set; } = DateFunctions.AddDays;

        /// <summary>
        /// Parameters for date function
        /// </summary>
        [DataMember(Name = nameof(DateFunctionParameters))]
        [JsonConfEditor(Label="Function parameters", Hidden = true, ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Date' }")]
        public DateFunctionParameters DateFunctionParameters { get; set; } = null;

        /// <summary>
        /// The obj argument must not be null, because its Vault is used right away to look up the
        /// definition.
        /// </summary>
        public PropertyValue CreatePropertyValue(ObjVerEx obj, MFIdentifier targetProp)
        {
            // The identifier is cast to its numeric ID. The definition it returns supplies the
            // data type and value list that Calculate passes on to the function.
            var targetPropertyDef = obj.Vault.PropertyDefOperations.GetPropertyDef((int)targetProp);

            TypedValue newValue = Calculate(obj, targetPropertyDef);

            return PropertyValueCreation.CreateProperty(targetPropertyDef, newValue);
        }

        public TypedValue Calculate(ObjVerEx obj, PropertyDef targetPropertyDef)
        {
            TypedValue result = new TypedValueClass();

            // A typed NULL of the target's data type is the result whenever there are no operands.
            result.SetValueToNULL(targetPropertyDef.DataType);

            var parameters = GetFunctionParameters(obj);

            // A parameters object that is not set makes GetFunctionParameters return null, and
            // that becomes an empty list here. For example, group Date with DateFunctionParameters
            // left null skips the function and returns the typed NULL.
            var parameterList = parameters?.ToList() ?? new List<TypedValue>();

            if (parameterList.Any())
            {
                // The function is only built once at least one operand exists. The current
                // FunctionsGroup is passed in, so the function and the operands always come from
                // the same group.
                var function = GetFunction(FunctionsGroup, obj.Vault);

                if (function == null)
                {
                    result = null;
                }
                else
                {
                    // The input data type is taken from the first operand. For the Date group that
                    // is the Date parameter, since DateFunctionParameters puts it first. The
                    // target's data type, its value list and the vault are passed so the function
                    // can shape its output to fit the property.
                    result = function.Calculate(parameterList, parameterList.First().DataType, targetPropertyDef.DataType, targetPropertyDef.ValueList, obj.Vault);
                }
            }

            // This runs on every path, including the unchanged NULL result, just before the value
            // is returned.
            result.NormalizeWhitespacesInTextValue();

            return result;
        }

        /// <summary>
        /// Only the Date group needs the vault when its function is built. Any unlisted group
        /// throws instead of returning a function.
        /// </summary>
        public IFunction GetFunction(FunctionsGroup functionsGroup, Vault vault) =>
            functionsGroup switch
            {
                FunctionsGroup.Text => Factory.GetTextFunction(TextFunction, TextFunctionParameters),
                FunctionsGroup.Date => Factory.GetDateFunction(DateFunction, DateFunctionParameters, vault),
                FunctionsGroup.Numeric => Factory.GetMathFunction(NumericFunction, NumericFunctionParameters),
                FunctionsGroup.Regex => Factory.GetRegexFunction(RegexFunction, RegexFunctionParameters),
                _ => throw new Exception($"Unrecognized function group {functionsGroup}.")
            };

        /// <summary>
        /// Returns null when the selected group's parameters object is not set, which Calculate
        /// treats as no operands. An unlisted group throws.
        /// </summary>
        public IEnumerable<TypedValue> GetFunctionParameters(ObjVerEx obj) =>
            FunctionsGroup switch
            {
                FunctionsGroup.Text => TextFunctionParameters?.GetParameterValues(obj),
                FunctionsGroup.Date => DateFunctionParameters?.GetParameterValues(obj),
                FunctionsGroup.Numeric => NumericFunctionParameters?.GetParameterValues(obj),
                FunctionsGroup.Regex => RegexFunctionParameters?.GetParameterValues(obj),
                _ => throw new Exception($"Unrecognized function group {FunctionsGroup}.")
            };
    }
}
