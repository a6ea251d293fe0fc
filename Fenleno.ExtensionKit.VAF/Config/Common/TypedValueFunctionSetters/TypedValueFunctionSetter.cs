/*
 * Configures how one property value is computed: an administrator picks a function group, a
 * function within that group and the group's parameter set, and this object turns them into a
 * TypedValue for a given object version. CreatePropertyValue looks up the target property
 * definition and calls Calculate with its data type. Calculate gathers parameter values through
 * GetFunctionParameters, builds the function through GetFunction and runs it. Both of those switch
 * on FunctionsGroup, so only the selected group's function and parameters are read; settings for
 * the other groups may remain in the configuration and are ignored.
 */
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFiles.VAF.Configuration.AdminConfigurations;
using MFilesAPI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Fenleno.ExtensionKit.VAF.Common.Functions;
using Fenleno.ExtensionKit.VAF.Common.Functions.Numeric;
using Fenleno.ExtensionKit.VAF.Common.Functions.Regex;
using Fenleno.ExtensionKit.VAF.Common.Functions.Text;
using Fenleno.ExtensionKit.VAF.Common.TypedValues;
using Fenleno.VAF.Helpers.Extensions.PropertyValue;
using Fenleno.ExtensionKit.VAF.Common.Functions.Date;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.VAF.Config.Common.TypedValueFunctionSetters
{
    [DataContract]
    public class TypedValueFunctionSetter
    {

        /// <summary>
        /// Drives the editor's visibility rules below and the switches in GetFunctionParameters and
        /// GetFunction.
        /// </summary>
        [DataMember(Name = "FunctionsGroup")]
        [JsonConfEditor(Label = "Functions group",
                         DefaultValue = FunctionsGroup.Text)]
        public FunctionsGroup FunctionsGroup
        {
            get
            {
                return functionsGroup;
            }
            set
            {
                functionsGroup = value;
            }
        }

        private FunctionsGroup functionsGroup;


        /// <summary>
        /// The Text fields are visible by default and are hidden once another group is chosen.
        /// Every other group's fields start hidden and are shown only for their own group.
        /// </summary>
        [DataMember(Name = "TextFunction")]
        [JsonConfEditor(Label = "Function",
                            DefaultValue = TextFunctions.Concatenate,
                            Hidden = false,
                            HideWhen = ".parent._children{ .key == 'FunctionsGroup' && .value != 'Text' }")]
        public TextFunctions TextFunction
        {
            get
            {
                return textFunction;
            }
            set
            {
                textFunction = value;
            }
        }

        private TextFunctions textFunction;


        [DataMember(Name = "TextFunctionParameters")]
        [JsonConfEditor(Label = "Function parameters",
                            ChildName = "Parameter",
                            Hidden = false,
                            HideWhen = ".parent._children{ .key == 'FunctionsGroup' && .value != 'Text' }")]
        public TextFunctionParemeters TextFunctionParameters
        {
            get
            {
                return textFunctionParameters;
            }
            set
            {
                textFunctionParameters = value;
            }
        }

        private TextFunctionParemeters textFunctionParameters;



        [DataMember(Name = "RegexFunction")]
        [JsonConfEditor(Label = "Function",
                            DefaultValue = RegexFunctions.Extract,
                            Hidden = true,
                            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Regex' }")]
        public RegexFunctions RegexFunction
        {
            get
            {
                return regexFunction;
            }
            set
            {
                regexFunction = value;
            }
        }

        private RegexFunctions regexFunction;


        [DataMember(Name = "RegexFunctionParameters")]
        [JsonConfEditor(Label = "Function parameters",
                            ChildName = "Parameter",
                            Hidden = true,
                            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Regex' }")]
        public RegexFunctionParemeters RegexFunctionParameters
        {
            get
            {
                return regexFunctionParameters;
            }
            set
            {
                regexFunctionParameters = value;
            }
        }

        private RegexFunctionParemeters regexFunctionParameters;

        [DataMember(Name = "NumericFunction")]
        [JsonConfEditor(Label = "Function",
                       DefaultValue = NumericFunctions.Sum,
                       Hidden = true,
                       ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Numeric' }")]
        public NumericFunctions NumericFunction
        {
            get
            {
                return numericFunction;
            }
            set
            {
                numericFunction = value;
            }
        }

        private NumericFunctions numericFunction;

        [DataMember(Name = "NumericFunctionParameters")]
        [JsonConfEditor(Label = "Function parameters",
                            ChildName = "Parameter",
                            Hidden = true,
                            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Numeric' }")]
        public NumericFunctionParameters NumericFunctionParameters
        {
            get
            {
                return numericFunctionParameters;
            }
            set
            {
                numericFunctionParameters = value;
            }
        }

        private NumericFunctionParameters numericFunctionParameters;

        [DataMember(Name = "DateFunction")]
        [JsonConfEditor(Label = "Function",
                       DefaultValue = DateFunctions.AddDays,
                       Hidden = true,
                       ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Date' }")]
        public DateFunctions DateFunction
        {
            get
            {
                return dateFunction;
            }
            set
            {
                dateFunction = value;
            }
        }

        /// <summary>
        /// Set to AddDays so a new object matches the editor default; the other function fields
        /// start at their enum's default value.
        /// </summary>
        private DateFunctions dateFunction = DateFunctions.AddDays;

        [DataMember(Name = "DateFunctionParameters")]
        [JsonConfEditor(Label = "Function parameters",
                            Hidden = true,
                            ShowWhen = ".parent._children{ .key == 'FunctionsGroup' && .value == 'Date' }")]
        public DateFunctionParameters DateFunctionParameters
        {
            get
            {
                return dateFunctionParameters;
            }
            set
            {
                dateFunctionParameters = value;
            }
        }

        private DateFunctionParameters dateFunctionParameters;

        /// <summary>
        /// Needs obj.Vault to resolve targetProp. The property definition's data type becomes the
        /// target type for the calculation, so the result is typed for the property it will be set
        /// on.
        /// </summary>
        public PropertyValue CreatePropertyValue(ObjVerEx obj, MFIdentifier targetProp)
        {
            var propertyDef = (PropertyDef)obj.Vault.PropertyDefOperations.GetPropertyDef(targetProp);

            var typedValue = this.Calculate(obj, propertyDef.DataType);

            // Builds the property value from the definition and the calculated typed value.
            return propertyDef.CreateProperty(typedValue);
        }

        public TypedValue Calculate(ObjVerEx obj, MFDataType targetDataType)
        {
            // Starts as a NULL of the target type, which is what is returned when no parameter
            // values exist.
            var result = new TypedValue();

            result.SetValueToNULL(targetDataType);

            // A null sequence from an unset parameter object becomes an empty list. ToList
            // evaluates the lazy Select once, so each parameter is read a single time.
            var parameters = this.GetFunctionParameters(obj)?.ToList() ?? new List<TypedValue>();

            // With no parameters, GetFunction is never called, so an unconfigured parameter set
            // yields a NULL value instead of the "Parameters not configured" exception.
            if (parameters.Any())
            {

                var function = this.GetFunction();

                // The first parameter's data type is passed as the source type. Example: for the
                // Date group the list is [date value, value to add], so the date value's type is
                // the source, while targetDataType comes from the caller.
                result = function?.Calculate(parameters, parameters.First().DataType, targetDataType, -1, obj.Vault);

            }

            // Applied whether or not a function ran, so the NULL result passes through it too.
            result.NormalizeWhitespacesInTextValue();

            return result;

        }

        /// <summary>
        /// Returns null when the selected group's parameter object is unset, and Calculate relies
        /// on that to produce a NULL result. Values come back in configured order, which is the
        /// order the function receives them.
        /// </summary>
        public IEnumerable<TypedValue> GetFunctionParameters(ObjVerEx obj)
        {
            switch (this.FunctionsGroup)
            {
                case FunctionsGroup.Text:
                    {
                        var parameters = this.TextFunctionParameters;

                        return parameters?.GetParameterValues(obj);
                    }
                case FunctionsGroup.Regex:
                    {
                        var parameters = this.RegexFunctionParameters;

                        return parameters?.GetParameterValues(obj);
                    }
                case FunctionsGroup.Numeric:
                    {
                        var parameters = this.NumericFunctionParameters;

                        return parameters?.GetParameterValues(obj);
                    }
                case FunctionsGroup.Date:
                    {
                        var parameters = this.DateFunctionParameters;

                        return parameters?.GetParameterValues(obj);
                    }
                // Reached only for a FunctionsGroup value that none of the cases above covers.
                default:
                    {
                        throw new Exception(string.Format("Unrecognized function group {0}.", this.FunctionsGroup));
                    }
            }
        }

        /// <summary>
        /// Never returns null: each branch either builds a new function instance or throws,
        /// including the "Parameters not configured" check in the group helpers. A fresh instance
        /// is created on every call.
        /// </summary>
        public IFunction GetFunction()
        {
            switch (this.FunctionsGroup)
            {
                case FunctionsGroup.Text:
                    {
                        return this.GetTextFunction();
                    }
                case FunctionsGroup.Regex:
                    {
                        return this.GetRegexFunction();
                    }
                case FunctionsGroup.Numeric:
                    {
                        return this.GetMathFunction();
                    }
                case FunctionsGroup.Date:
                    {
                        return this.GetDateFunction();
                    }
                default:
                    {
                        throw new Exception(string.Format("Unrecognized function group {0}.", this.FunctionsGroup));
                    }
            }
        }

        /// <summary>
        /// The null check matters for direct callers of GetFunction; through Calculate, this point
        /// is reached only after parameter values were found, so the set exists. The numeric
        /// functions take no constructor arguments.
        /// </summary>
        private IFunction GetMathFunction()
        {

            var parameters = this.NumericFunctionParameters;

            if (parameters == null)
            {
                throw new Exception("Parameters not configured.");
            }

            switch (this.NumericFunction)
            {
                case NumericFunctions.Sum:
                    {
                        return new Sum();
                    }
                case NumericFunctions.Subtract:
                    {
                        return new Subtract();
                    }
                case NumericFunctions.Multiply:
                    {
                        return new Multiply();
                    }
                case NumericFunctions.Divide:
                    {
                        return new Divide();
                    }
                case NumericFunctions.Average:
                    {
                        return new Average();
                    }
                case NumericFunctions.Percent:
                    {
                        return new Percent();
                    }
                default:
                    {
                        throw new Exception(string.Format("Unrecognized math function {0}.", this.NumericFunction));
                    }
            }

        }

        /// <summary>
        /// Follows the same pattern as the numeric helper: a missing DateFunctionParameters throws,
        /// and each date function is created without arguments and receives the date and amount
        /// only when Calculate runs.
        /// </summary>
        private IFunction GetDateFunction()
        {

            var parameters = this.DateFunctionParameters;

            if (parameters == null)
            {
                throw new Exception("Parameters not configured.");
            }

            switch (this.DateFunction)
            {
                case DateFunctions.AddHours:
                    {
                        return new DateAddHours();
                    }
                case DateFunctions.AddDays:
                    {
                        return new DateAddDays();
                    }
                case DateFunctions.AddMonths:
                    {
                        return new DateAddMonths();
                    }
                case DateFunctions.AddYears:
                    {
                        return new DateAddYears();
                    }
                default:
                    {
                        throw new Exception(string.Format("Unrecognized date function {0}.", this.DateFunction));
                    }
            }

        }

        /// <summary>
        /// Each text function is given the configured separator, which the help text describes as
        /// the joiner used when there are several parameters.
        /// </summary>
        private IFunction GetTextFunction()
        {

            var parameters = this.TextFunctionParameters;

            if (parameters == null)
            {
                throw new Exception("Parameters not configured.");
            }

            switch (this.TextFunction)
            {
                case TextFunctions.Concatenate:
                    {
                        return new Concatenate(this.TextFunctionParameters.Separator);
                    }
                case TextFunctions.ToLower:
                    {
                        return new ToLower(this.TextFunctionParameters.Separator);
                    }
                case TextFunctions.ToUpper:
                    {
                        return new ToUpper(this.TextFunctionParameters.Separator);
                    }
                case TextFunctions.ToLowerInvariant:
                    {
                        return new ToLowerInvariant(this.TextFunctionParameters.Separator);
                    }
                case TextFunctions.ToUpperInvariant:
                    {
                        return new ToUpperInvariant(this.TextFunctionParameters.Separator);
                    }
                default:
                    {
                        throw new Exception(string.Format("Unrecognized text function {0}.", this.TextFunction));
                    }
            }

        }

        /// <summary>
        /// Extract is built from all four regex settings: the separator inherited from the text
        /// parameters, the pattern, the zero-based match group and the start index.
        /// </summary>
        private IFunction GetRegexFunction()
        {

            var parameters = this.RegexFunctionParameters;

            if (parameters == null)
            {
                throw new Exception("Parameters not configured.");
            }

            switch (this.RegexFunction)
            {
                case RegexFunctions.Extract:
                    {
                        return new Extract(this.RegexFunctionParameters.Separator,
                                           this.RegexFunctionParameters.Regex,
                                           this.RegexFunctionParameters.MatchGroup,
                                           this.RegexFunctionParameters.Start);
                    }
                // Any RegexFunction value other than Extract is rejected here.
                default:
                    {
                        throw new Exception(string.Format("Unrecognized regex function {0}.", this.RegexFunction));
                    }
            }

        }

    }

}
