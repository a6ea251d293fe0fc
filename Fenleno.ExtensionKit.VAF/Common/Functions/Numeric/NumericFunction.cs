/*
 * Turns a list of M-Files typed values into one typed value. It picks the overload that matches
 * the source data type, runs the subclass's calculation and converts the result to the target
 * type. Integer, 64-bit integer and floating inputs go to the int, long and decimal overloads.
 * Lookup inputs go to the lookup methods, and their item IDs are de-duplicated in a set before
 * conversion. The decimal path passes through a public wrapper that rounds whatever
 * CalculateDecimal returns. Empty input and null results both become a null value of the target
 * type.
 */
using System;
using System.Collections.Generic;
using Fenleno.VAF.Function.Interfaces;
using Fenleno.VAF.Helpers.Extensions.TypedValue;
using MFilesAPI;
using System.Linq;

namespace Fenleno.ExtensionKit.VAF.Common.Functions.Numeric
{
    public abstract class NumericFunction : Function, INumericFunction
    {
        public abstract IEnumerable<Lookup> CalculateLookups(IEnumerable<TypedValue> typedValues);

        public abstract IEnumerable<Lookup> CalculateMultiSelectLookups(IEnumerable<TypedValue> typedValues);

        public override TypedValue Calculate(IEnumerable<TypedValue> values, MFDataType fromDataType, MFDataType toDataType, int toValueList, Vault vault)
        {
            // A null sequence is treated like an empty one, and copying to a list means the source
            // is enumerated once even though it is read twice below.
            var valuesList = values?.ToList() ?? new List<TypedValue>();

            if (!valuesList.Any())
            {
                var valueClass = new TypedValueClass();
                valueClass.SetValueToNULL(toDataType);
                return valueClass;
            }

            switch (fromDataType)
            {
                case MFDataType.MFDatatypeInteger:
                    var intCalculation = this.Calculate(valuesList.Select(v => v.ToInt()));
                    // A null result, such as division by zero, gives an empty property.
                    if (!intCalculation.HasValue) return NullValue(toDataType);
                    return intCalculation.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
                case MFDataType.MFDatatypeInteger64:
                    var longCalculation = this.Calculate(valuesList.Select(v => v.ToLong()));
                    if (!longCalculation.HasValue) return NullValue(toDataType);
                    return longCalculation.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
                case MFDataType.MFDatatypeFloating:
                    var decimalCalculation = this.Calculate((IEnumerable<decimal?>)valuesList.Select(v => v.ToDecimal())?.ToList());
                    if (!decimalCalculation.HasValue) return NullValue(toDataType);
                    return decimalCalculation.GetValueOrDefault().ConvertTo(toDataType, vault, toValueList);
                case MFDataType.MFDatatypeLookup:
                    // Duplicate item IDs from the subclass collapse in the set, so [5, 5, 7] is
                    // converted as {5, 7}.
                    var lookupCalculation = CalculateLookups(valuesList).Select(l => l.Item) ?? new int[0];
                    return new HashSet<int>(lookupCalculation).ConvertTo(toDataType, vault, toValueList, true);
                case MFDataType.MFDatatypeMultiSelectLookup:
                    var calculationHashSet = new HashSet<int>();
                    var calculationResult = CalculateMultiSelectLookups(valuesList)?.Select(i => i.Item) ?? new int[0];
                    foreach (var calculationResultItem in calculationResult)
                    {
                        calculationHashSet.Add(calculationResultItem);
                    }
                    return calculationHashSet.ConvertTo(toDataType, vault, toValueList, true);
                default:
                    throw new Exception(string.Format("Sum function is not supported for properties of type {0}.", values.FirstOrDefault()?.DataType));
            }
        }

        private static TypedValue NullValue(MFDataType dataType)
        {
            var valueClass = new TypedValueClass();
            valueClass.SetValueToNULL(dataType);
            return valueClass;
        }

        public abstract int? Calculate(IEnumerable<int?> values);

        public abstract long? Calculate(IEnumerable<long?> values);

        protected abstract decimal? CalculateDecimal(IEnumerable<decimal?> values);

        /// <summary>
        /// Callers reach a subclass's decimal logic only through this method, so every decimal
        /// result is rounded the same way.
        /// </summary>
        public decimal? Calculate(IEnumerable<decimal?> values)
        {
            /* M-Files API supports up to 4 decimal places. However, up to 
             * some version, there was an issue with floating values where 
             * no more than two decimal places could be shown.
             * 
             * This is the reason for limiting the result to 2 decimal places.
             */
            var result = this.CalculateDecimal(values);
            if (result.HasValue)
            {
                // Math.Round on decimal rounds half to even by default: 3.3333 becomes 3.33,
                // 10.005 becomes 10.00 and 10.015 becomes 10.02.
                result = Math.Round(result.Value, 2);
            }

            //If the decimal value is _almost_ integer, round it to the 0 decimals
            if (result.HasValue && Math.Abs(result.Value % 1) < 0.01m)
            {
                // After two-place rounding the fraction is a multiple of 0.01, so this test passes
                // only when it is zero, and the step drops trailing zeros, turning 10.00 into 10.
                result = Math.Round(result.Value, 0);
            }

            return result;
        }
    }
}
