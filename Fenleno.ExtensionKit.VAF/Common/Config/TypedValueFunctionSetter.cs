/*
 * Computes a property value from a configured function: FunctionsGroup selects text, numeric or
 * date, and only that group's function and parameter members are used. CreatePropertyValue looks
 * up the target property definition and calls Calculate with its data type. Calculate collects
 * parameter values from the object through GetFunctionParameters, then asks GetFunction for a new
 * function instance and runs it. When no parameter values come back, the result is a NULL value of
 * the target type. An unrecognized group or function raises an exception.
 */
using MFilesAPI;
using MFiles.VAF.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Functions;
using Fenleno.VAF.Helpers.Extensions;

namespace Fenleno.ExtensionKit.VAF.Common.Config
{
    [DataContract]
    public class TypedValueFunctionSetter
    {
        [DataMember(Name = "FunctionsGroup")]
        [JsonConfEditor(Label = "Functions group", DefaultValue = FunctionsGroup.Text)]
        public FunctionsGroup FunctionsGroup { get; set; }

        /// <summary>
        /// The text pair is visible by default and hidden when another group is picked, while the
        /// numeric and date pairs below start hidden and are shown only for their own group.
        /// </summary>
        [DataMember(Name = "TextFunction")]
        [JsonConfEditor(Label = "Function", DefaultValue = TextFunctions.Concatenate,
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FunctionsGroup' && .value != 'Text' }")]
        public TextFunctions TextFunction { get; set; }

        [DataMember(Name = "TextFunctionParameters")]
        [JsonConfEditor(Label = "Parameters", ChildName = "Parameter",
            Hidden = false,
            HideWhen = ".parent._children{ .key == 'FunctionsGroup' && .value != 'Text' }")]
        public TextFunctionParemeters TextFunctionParemeters { get; set; }

        [DataMember(Name = "NumericFunction")]
        [JsonConfEditor(Label = "Function", DefaultValue = NumericFunctions.Sum,
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Numeric' }")]
        public NumericFunctions NumericFunction { get; set; }

        [DataMember(Name = "NumericFunctionParameters")]
        [JsonConfEditor(Label = "Parameters", ChildName = "Parameter",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Numeric' }")]
        public NumericFunctionParameters NumericFunctionParameters { get; set; }

        [DataMember(Name = "DateFunction")]
        [JsonConfEditor(Label = "Function", DefaultValue = DateFunctions.AddDays,
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Date' }")]
        public DateFunctions DateFunction { get; set; }

        [DataMember(Name = "DateFunctionParameters")]
        [JsonConfEditor(Label = "Parameters",
            Hidden = true,
            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Date' }")]
        public DateFunctionParameters DateFunctionParameters { get; set; }

        public PropertyValue CreatePropertyValue(MFiles.VAF.Common.ObjVerEx obj, MFIdentifier targetProp)
        {
            // The target property's data type decides both the NULL fallback and the type the
            // function must produce.
            var targetPropDef = obj.Vault.PropertyDefOperations.GetPropertyDef(targetProp);
            var tv = Calculate(obj, targetPropDef.DataType);

            return targetPropDef.CreateProperty(tv);
        }

        public TypedValue Calculate(MFiles.VAF.Common.ObjVerEx obj, MFDataType targetDataType)
        {
            IEnumerable<TypedValue> parameters = null;
            // Starting from a NULL of the target type makes an empty parameter list yield a
            // cleared value rather than an untyped one.
            TypedValue value = new TypedValue();
            value.SetValueToNULL(targetDataType);

            parameters = GetFunctionParameters(obj);
            if (parameters != null &&
                parameters.Any())
            {
                // The first parameter's data type is passed as the input type for all parameters,
                // alongside the target type, -1 and the vault.
                value = GetFunction(obj.Vault).Calculate(parameters,
                    parameters.First().DataType,
                    targetDataType,
                    -1,
                    obj.Vault);
            }

            return value;
        }

        /// <summary>
        /// Reads the configured parameter values from the object for the selected group only; the
        /// other groups' parameter members are ignored even if filled in.
        /// </summary>
        public IEnumerable<TypedValue> GetFunctionParameters(MFiles.VAF.Common.ObjVerEx obj)
        {
            switch (FunctionsGroup)
            {
                case FunctionsGroup.Text:
                    return TextFunctionParemeters.GetParameterValues(obj);
                case FunctionsGroup.Date:
                    return DateFunctionParameters.GetParameterValues(obj);
                case FunctionsGroup.Numeric:
                    return NumericFunctionParameters.GetParameterValues(obj);
                default:
                    // Reached when FunctionsGroup holds a value other than Text, Date or Numeric.
                    throw new System.Exception($"Unrecognized function group {FunctionsGroup}.");
            }
        }

        /// <summary>
        /// Maps the group and its selected function to a new IFunction instance on each call.
        /// </summary>
        public IFunction GetFunction(Vault vault)
        {
            switch (FunctionsGroup)
            {
                case FunctionsGroup.Text:
                    return GetTextFunction();
                case FunctionsGroup.Date:
                    return GetDateFunction();
                case FunctionsGroup.Numeric: //Math functions
                    return GetMathFunction();
                default:
                    throw new System.Exception($"Unrecognized function group {FunctionsGroup}.");
            }
        }

        private IFunction GetMathFunction()
        {
            // A numeric group without parameters configured is rejected before any function is
            // chosen.
            if (NumericFunctionParameters == null)
            {
                throw new System.Exception("Parameters not configured.");
            }

            // Each enum value maps to a fresh instance with no constructor arguments.
            switch (NumericFunction)
            {
                case NumericFunctions.Sum:
                    return new Sum();
                case NumericFunctions.Multiply:
                    return new Multiply();
                case NumericFunctions.Average:
                    return new Average();

                default:
                    throw new System.Exception($"Unrecognized math function {NumericFunction}.");
            }
        }

        private IFunction GetDateFunction()
        {
            // Date functions need the date parameter set configured, even though the chosen
            // function takes no arguments here.
            if (DateFunctionParameters == null)
            {
                throw new System.Exception("Parameters not configured.");
            }

            switch (DateFunction)
            {
                case DateFunctions.AddDays:
                    return new DateAddDays();
                case DateFunctions.AddMonths:
                    return new DateAddMonths();
                case DateFunctions.AddYears:
                    return new DateAddYears();
                default:
                    throw new System.Exception($"Unrecognized date function {DateFunction}.");
            }
        }

        private IFunction GetTextFunction()
        {
            if (TextFunctionParemeters == null)
            {
                throw new System.Exception("Parameters not configured.");
            }

            // Every text function is built with the configured separator, including the case
            // conversions; for example, Concatenate with separator ", " is created as new
            // Concatenate(", ").
            switch (TextFunction)
            {
                case TextFunctions.Concatenate:
                    return new Concatenate(TextFunctionParemeters.Separator);
                case TextFunctions.ToLower:
                    return new ToLower(TextFunctionParemeters.Separator);
                case TextFunctions.ToUpper:
                    return new ToUpper(TextFunctionParemeters.Separator);
                case TextFunctions.ToLowerInvariant:
                    return new ToLowerInvariant(TextFunctionParemeters.Separator);
                case TextFunctions.ToUpperInvariant:
                    return new ToUpperInvariant(TextFunctionParemeters.Separator);
                default:
                    // A TextFunction value outside the five handled cases ends here with an
                    // exception.
                    throw new System.Exception($"Unrecognized text function {TextFunction}.");
            }
        }
    }
}
