// Gap filled by helper "common3": the function factory and the date-add function that 026 calls but no file holds
// (Config/Common/PropertySetters/TypedValueFunctionSetter.GetFunction, Config/Common/Conditions/MathPropertyCondition:
// `Factory.GetTextFunction/GetDateFunction/GetMathFunction/GetRegexFunction(...)`), and the numeric parameter that
// MathPropertyCondition lists (`NumericFunctionParameterExt`: IsValid, GetParameterValues(source, searchResult)).
// Written from those callers and the function classes of 026 (Functions/Text, Regex, Numeric, Calendar/IDate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MFiles.VAF.Common;
using MFiles.VAF.Configuration;
using MFilesAPI;
using Fenleno.ExtensionKit.Common.Config.Common;
using Fenleno.ExtensionKit.Common.Config.Common.Calendar;
using Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters;
using Fenleno.ExtensionKit.Common.Functions.Numeric;
using Fenleno.ExtensionKit.Common.Functions.Regex;
using Fenleno.ExtensionKit.Common.Functions.Text;
using Fenleno.VAF.Helpers.Extensions.TypedValue;

namespace Fenleno.ExtensionKit.Common.Functions
{
    /// <summary>Creates the configured function of each group; an unknown function throws.</summary>
    public static class Factory
    {
        public static IFunction GetTextFunction(TextFunctions function, TextFunctionParemeters parameters)
        {
            var separator = parameters?.Separator;
            switch (function)
            {
                case TextFunctions.Concatenate: return new Concatenate(separator);
                case TextFunctions.ToLower: return new ToLower(separator);
                case TextFunctions.ToUpper: return new ToUpper(separator);
                case TextFunctions.ToLowerInvariant: return new ToLowerInvariant(separator);
                case TextFunctions.ToUpperInvariant: return new ToUpperInvariant(separator);
                default: throw new Exception($"Unrecognized text function {function}.");
            }
        }

        public static IFunction GetRegexFunction(RegexFunctions function, RegexFunctionParemeters parameters)
        {
            if (parameters == null) throw new Exception("Parameters not configured.");
            switch (function)
            {
                case RegexFunctions.Extract: return new Extract(parameters.Separator, parameters.Regex, 0, parameters.MatchGroup, parameters.Start);
                default: throw new Exception($"Unrecognized regex function {function}.");
            }
        }

        public static IFunction GetMathFunction(NumericFunctions function, NumericFunctionParameters parameters) => GetMathFunction(function);

        public static IFunction GetMathFunction(NumericFunctions function, IEnumerable<NumericFunctionParameterExt> parameters) => GetMathFunction(function);

        private static IFunction GetMathFunction(NumericFunctions function)
        {
            switch (function)
            {
                case NumericFunctions.Sum: return new Sum();
                case NumericFunctions.Subtract: return new Subtract();
                case NumericFunctions.Multiply: return new Multiply();
                case NumericFunctions.Divide: return new Divide();
                case NumericFunctions.Average: return new Average();
                case NumericFunctions.Percent: return new Percent();
                default: throw new Exception($"Unrecognized math function {function}.");
            }
        }

        /// <summary>With ExcludeNonWorking, days are counted over working days only (the parameters' non-working days).</summary>
        public static IFunction GetDateFunction(DateFunctions function, DateFunctionParameters parameters, Vault vault)
        {
            if (parameters == null) throw new Exception("Parameters not configured.");
            var nonWorking = parameters.ExcludeNonWorking ? parameters.GetNonWorkingDays()?.ToList() : null;
            switch (function)
            {
                case DateFunctions.AddHours: return new DateAdd((d, n) => d.AddHours(n));
                case DateFunctions.AddDays: return new DateAdd((d, n) => AddDays(d, n, nonWorking, vault));
                case DateFunctions.AddMonths: return new DateAdd((d, n) => d.AddMonths(n));
                case DateFunctions.AddYears: return new DateAdd((d, n) => d.AddYears(n));
                default: throw new Exception($"Unrecognized date function {function}.");
            }
        }

        private static DateTime AddDays(DateTime date, int days, List<NonWorkingDay> nonWorking, Vault vault)
        {
            if (nonWorking == null || nonWorking.Count == 0)
                return date.AddDays(days);
            var step = days < 0 ? -1 : 1;
            for (var left = Math.Abs(days); left > 0;)
            {
                date = date.AddDays(step);
                if (!nonWorking.Any(d => d != null && d.DateMatches(vault, date)))
                    left--;
            }
            return date;
        }
    }

    /// <summary>Shifts the first date or timestamp value by the first integer value; no date gives an empty value.</summary>
    public class DateAdd : Function
    {
        private readonly Func<DateTime, int, DateTime> _add;

        public DateAdd(Func<DateTime, int, DateTime> add) { _add = add; }

        public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            var result = new TypedValue();
            result.SetValueToNULL(toDataType);
            var list = values?.Where(v => v != null).ToList() ?? new List<TypedValue>();
            if (!list.Any())
                return result;
            if (fromDataType != MFDataType.MFDatatypeDate && fromDataType != MFDataType.MFDatatypeTimestamp)
                throw new Exception($"DateAdd function is not supported for properties of type {fromDataType}.");
            var date = list.FirstOrDefault(v => v.DataType == MFDataType.MFDatatypeDate || v.DataType == MFDataType.MFDatatypeTimestamp)?.ToDateTime();
            var count = list.FirstOrDefault(v => v.DataType == MFDataType.MFDatatypeInteger || v.DataType == MFDataType.MFDatatypeInteger64)?.ToInt() ?? 0;
            return date.HasValue ? _add(date.Value, count).ConvertTo(toDataType) : result;
        }
    }
}

namespace Fenleno.ExtensionKit.Common.Config.Common.FunctionParameters
{
    /// <summary>A numeric function parameter read from the source object or from the vault search result.</summary>
    [DataContract]
    public class NumericFunctionParameterExt : NumericFunctionParameter
    {
        [DataMember(Order = 10, Name = "ValueFrom")]
        [JsonConfEditor(Label = "Value from", IsRequired = false, DefaultValue = ValueFrom.Source, HelpText = "Object the parameter value is read from: the source object or the vault search result.")]
        public ValueFrom ValueFrom { get; set; }

        public IEnumerable<TypedValue> GetParameterValues(ObjVerEx source, ObjVerEx searchResult)
            => new[] { GetParameterValue(ValueFrom.GetObject(source, searchResult)) };
    }
}
